/*
 * Tracks file transfer tasks for each device, and passes every task status change to the database
 * and to subscribers through one shared manager. Tasks are bound to device ID–keyed collections of
 * TaskAction wrappers. A 1500 ms timer starts queued uploads while each device's TaskCount is
 * below one, and downloads are started directly. Updates from actions come back through
 * TaskUpdateHandler, which persists the task, removes or keeps its entry, frees the device slot
 * and raises TaskUpdate. Batches wait in a dictionary until they are started, refused or failed,
 * and a separate list holds received tasks. AirCommon passes through values from Common, creates
 * numeric ids, reads and sets flag files, and plays sounds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using SeldeVia;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Transfer manager.
    /// </summary>
    public class TransferManager
    {
        /// <summary>
        /// Created on first ShareInstance access; Dispose sets it to null so the next access builds
        /// a new manager with its own timer.
        /// </summary>
        static TransferManager instance = null;
        /// <summary>
        /// Serializes singleton creation so concurrent first accesses cannot construct two
        /// managers.
        /// </summary>
        static Object lockHelper = new object();

        /// <summary>
        /// Raised by RaiseTaskUpdate each time a task's status is published, whether or not the
        /// task is bound to a collection.
        /// </summary>
        public event TaskActionDelegate TaskUpdate;
        /// <summary>
        /// Raised only for tasks found in their device collection, and passes that collection so
        /// listeners can read its counters and failure flag.
        /// </summary>
        public event Action<TaskInfo, TaskActionCollection> TaskUpdateForDevice;
        /// <summary>
        /// Reports batch-level outcomes (Start, Refused, Failed, Wait, Cancel) for the device that
        /// owns the batch.
        /// </summary>
        public event Action<AirDevice, TaskStatusEnum> BatchTaskUpdate;

        public AirSocket Socket;

        /// <summary>
        /// Its handler stops it while it runs and restarts it in finally, so polling passes never
        /// overlap even when one takes longer than 1500 ms.
        /// </summary>
        System.Timers.Timer monitorPollingTimer;
        /// <summary>
        /// Batches waiting for a start, refuse or fail decision, keyed by BatchTask.Identity; empty
        /// batches are never stored.
        /// </summary>
        Dictionary<string, BatchTask> waitingDict;
        /// <summary>
        /// One collection per device ID, created on demand by GetCollection; both GetCollection and
        /// the timer lock on this dictionary.
        /// </summary>
        Dictionary<string, TaskActionCollection> collectionDictionary;
        /// <summary>
        /// Identities of waiting batch downloads that were cancelled or deleted, queried through
        /// CheckRemoveRecv; duplicates are never added.
        /// </summary>
        List<string> listRemoveRecevies;
        /// <summary>
        /// Stays null until the first AddReceiveTask, so the lookup and removal methods check for
        /// null first.
        /// </summary>
        List<TaskInfo> listRecevie;

        /// <summary>
        /// Private so instances only come from ShareInstance; polling begins as soon as the
        /// constructor finishes, so the first access to the singleton also starts the queue.
        /// </summary>
        TransferManager()
        {
            EventBus.Shares.Register(this);
            Socket = AirSocket.Shares;
            waitingDict = new Dictionary<string, BatchTask>();
            collectionDictionary = new Dictionary<string, TaskActionCollection>();
            listRemoveRecevies = new List<string>();
            monitorPollingTimer = new System.Timers.Timer(1500);
            monitorPollingTimer.Elapsed += TaskTimerHandler;
            monitorPollingTimer.Start();
        }

        /// <summary>
        /// Lazily creates the singleton under lockHelper and returns the same instance until
        /// Dispose clears it.
        /// </summary>
        public static TransferManager ShareInstance
        {
            get 
            {
                lock (lockHelper)
                {
                    if (instance == null)
                    {
                        instance = new TransferManager();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Builds the list on first use, then appends under a lock on the list itself; duplicates
        /// are allowed.
        /// </summary>
        public void AddReceiveTask(TaskInfo task)
        {
            if (listRecevie == null)
            {
                listRecevie = new List<TaskInfo>();
            }

            lock (listRecevie)
            {
                listRecevie.Add(task);
            }
        }

        /// <summary>
        /// Returns the first entry whose Identify matches id, or null when none matches or nothing
        /// was ever added.
        /// </summary>
        public TaskInfo GetReceiveTask(string id)
        {
            if (listRecevie == null)
            {
                return null;
            }

            return listRecevie.Find((a) =>
              {
                  return a.Identify.Compare(id);
              });
        }

        /// <summary>
        /// Removes every entry matching id, so duplicates added earlier all go in one call.
        /// </summary>
        public void RemoveReceiveTask(string id)
        {
            if (listRecevie == null)
                return;
            lock (listRecevie)
            {
                listRecevie.RemoveAll((a) =>
                {
                    return a.Identify.Compare(id);
                });
            }
        }

        /// <summary>
        /// Unregisters from the event bus, stops the timer, cancels running actions and empties
        /// every device collection; any exception is logged and not rethrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                EventBus.Shares.Unregister(this);

                instance = null;

                if (monitorPollingTimer != null)
                {
                    monitorPollingTimer.Stop();
                    monitorPollingTimer.Dispose();
                }

                if (collectionDictionary != null)
                {
                    foreach (TaskActionCollection collection in collectionDictionary.Values)
                    {
                        // Running actions are cancelled only while the socket is not in the
                        // Terminate state; in that state the collections are just cleared.
                        if (AirSocket.Shares.SocketState != GarroVikStateEnum.Terminate)
                        {
                            // Walking from the end keeps the remaining indexes valid if a cancel
                            // removes its own entry from the collection.
                            for (var i = collection.Count - 1; i >= 0; i--)
                            {
                                var taskAction = collection[i];
                                if (taskAction != null && taskAction.Task.IsRunning)
                                {
                                    taskAction.Cancel();
                                }
                            } //end; for var i = collection.Count - 1
                        }

                        collection.Clear();
                    } // endl collectionDictionary.Values

                    collectionDictionary.Clear();
                    collectionDictionary = null;
                } // end if (collectionDictionary != null)
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[TransferManger] Dispose");
            }

            instance = null;
        }

        /// <summary>
        /// Get-or-create under the dictionary lock, so the result is never null; asking about an
        /// unknown device ID leaves an empty collection registered for it.
        /// </summary>
        private TaskActionCollection GetCollection(string strDeviceId)
        {
            TaskActionCollection collection;
            lock (collectionDictionary)
            {
                collectionDictionary.TryGetValue(strDeviceId, out collection);
                if (collection == null)
                {
                    collection = new TaskActionCollection();
                    collectionDictionary.Add(strDeviceId, collection);
                }
            }

            return collection;
        }

        /// <summary>
        /// Wraps the task in a TaskAction that shares this manager's socket and reports back to
        /// TaskUpdateHandler, then queues it without starting it; the timer or StartDownload does
        /// the starting.
        /// </summary>
        private void BindTaskAction(TaskInfo task)
        {
            TaskActionCollection collection = GetCollection(task.Device.DeviceID);
            TaskAction taskAction = new TaskAction(task);
            taskAction.Socket = this.Socket;
            // Unsubscribing before subscribing keeps a single handler attached, so one status
            // change is never processed twice.
            taskAction.TaskUpdate -= TaskUpdateHandler;
            taskAction.TaskUpdate += TaskUpdateHandler;
            collection.Add(taskAction);
        }

        /// <summary>
        /// Registers a task once per device: if the Identify is already bound, nothing happens.
        /// Exceptions are logged and swallowed.
        /// </summary>
        public void Add(TaskInfo task)
        {
            try
            {
                TaskActionCollection collection = GetCollection(task.Device.DeviceID);
                if (!collection.ContainsKey(task.Identify))
                {
                    BindTaskAction(task);
                    // Publishes the initial state at once through the same path that later updates
                    // take, so listeners and the device collection see the new task immediately.
                    TaskUpdateHandler(task, EventArgs.Empty);

                    // The filter uses the file name without its extension; for example "photo.jpg"
                    // becomes "photo".
                    AirConfig.Shares.AddFileNotifyFilter(task.Device.DeviceID, Path.GetFileNameWithoutExtension(task.FileName));

                    // Only tasks outside a batch get a database row here; batch items are inserted
                    // by RefreshBatchTaskUI.
                    if (task.BatchIdentity.IsEmpty())
                    {
                        AirFileTransferDB.ShareInstance.InsertFileTransfer(task);
                    }
                } // endif (!this.Contains(collection.Identify))
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[TransferManger] Add");
            }
        }

        /// <summary>
        /// Wires the socket and update handler, then starts the TaskSocket at once; it is not held
        /// in any device collection.
        /// </summary>
        public void Add(TaskSocket taskSocket)
        {
            taskSocket.Socket = this.Socket;
            taskSocket.TaskUpdate -= TaskUpdateHandler;
            taskSocket.TaskUpdate += TaskUpdateHandler;
            taskSocket.Start();
        }

        /// <summary>
        /// Ignores a batch whose Identity is already waiting, and also ignores a batch with no
        /// items.
        /// </summary>
        public void Add(BatchTask batchTask)
        {
            if (!waitingDict.ContainsKey(batchTask.Identity))
            {
                if (batchTask.Count > 0)
                {
                    waitingDict.Add(batchTask.Identity, batchTask);
                }
            }
        }

        /// <summary>
        /// Gets the task from batch.
        /// </summary>
        /// <returns>The task from batch.</returns>
        /// <param name="batchId">Batch identifier.</param>
        /// <param name="taskId">Task identifier.</param>
        public TaskInfo GetTaskFromBatch(string batchId, string taskId)
        {
            // Returns null when the batch is not waiting or when none of its items matches taskId.
            TaskInfo task = null;

            BatchTask batchTask;
            if (waitingDict.TryGetValue(batchId, out batchTask))
            {
                task = batchTask.Items.Find((aa) =>
                {
                    return aa.Identify.Compare(taskId);
                });
            }

            return task;
        }

        /// <summary>
        /// Adds the remove recv.
        /// </summary>
        /// <param name="identity">Identity.</param>
        public void AddRemoveRecv(string identity)
        {
            if (!listRemoveRecevies.Contains(identity))
                listRemoveRecevies.Add(identity);
        }

        /// <summary>
        /// Checks the remove recv.
        /// </summary>
        /// <returns><c>true</c>, if remove recv was checked, <c>false</c> otherwise.</returns>
        /// <param name="identity">Identity.</param>
        public bool CheckRemoveRecv(string identity)
        {
            return listRemoveRecevies.Contains(identity);
        }

        /// <summary>
        /// Starts the batch task.
        /// </summary>
        /// <param name="identity">Identity.</param>
        public void StartBatchTask(string identity)
        {
            // Binds every item of a waiting batch through Add, removes the batch and reports
            // Start; an unknown identity does nothing.
            BatchTask batchTask;
            if (waitingDict.TryGetValue(identity, out batchTask))
            {
                for (var i = 0; i < batchTask.Items.Count; i++)
                {
                    var task = batchTask.Items[i];
                    // Marking the item as batch-verified makes a later ReSet on it take the direct
                    // retry path instead of sending a new verification batch.
                    task.HasBatchVerify = true;
                    Add(task);
                }
                waitingDict.Remove(identity);

                BatchTaskUpdateHandler(batchTask.Device, TaskStatusEnum.Start);
            }
        }

        /// <summary>
        /// Refuses the batch task.
        /// </summary>
        /// <param name="identity">Identity.</param>
        public void RefuseBatchTask(string identity)
        {
            // Marks each item Refused and publishes it, then drops the batch so it can no longer
            // be started.
            BatchTask batchTask;
            if (waitingDict.TryGetValue(identity, out batchTask))
            {
                foreach (var item in batchTask.Items)
                {
                    item.Status = TaskStatusEnum.Refused;
                    RaiseTaskUpdate(item);
                }
                waitingDict.Remove(identity);
                BatchTaskUpdateHandler(batchTask.Device, TaskStatusEnum.Refused);
            }
        }

        /// <summary>
        /// Fails the batch task.
        /// </summary>
        /// <param name="identity">Identity.</param>
        public void FailBatchTask(string identity)
        {
            // Same flow as RefuseBatchTask, but with the Failed status.
            BatchTask batchTask;
            if (waitingDict.TryGetValue(identity, out batchTask))
            {
                foreach (var item in batchTask.Items)
                {
                    item.Status = TaskStatusEnum.Failed;
                    RaiseTaskUpdate(item);
                }
                waitingDict.Remove(identity);
                BatchTaskUpdateHandler(batchTask.Device, TaskStatusEnum.Failed);
            }
        }

        /// <summary>
        /// Waits the batch task.
        /// </summary>
        /// <param name="identity">Identity.</param>
        public void WaitBatchTask(string identity)
        {
            // Unlike refuse and fail, the batch stays in waitingDict, so it can still be started,
            // refused or failed later.
            BatchTask batchTask;
            if (waitingDict.TryGetValue(identity, out batchTask))
            {
                foreach (var item in batchTask.Items)
                {
                    item.Status = TaskStatusEnum.Wait;
                    RaiseTaskUpdate(item);
                }
                BatchTaskUpdateHandler(batchTask.Device, TaskStatusEnum.Wait);
            }
        }

        /// <summary>
        /// Checks the batch task.
        /// </summary>
        /// <returns><c>true</c>, if batch task was checked, <c>false</c> otherwise.</returns>
        /// <param name="identity">Identity.</param>
        public bool CheckBatchTask(string identity)
        {
            // True only if the batch is still waiting and at least one item is not cancelled; an
            // unknown batch, an empty item list or all-cancelled items give false.
            bool hasUncancelledItem = false;

            BatchTask batchTask;
            if (waitingDict.TryGetValue(identity, out batchTask))
            {
                hasUncancelledItem = batchTask.Items.Any((item) =>
                {
                    return !item.IsCancelled;
                });
            }

            return hasUncancelledItem;
        }

        /// <summary>
        /// Refreshs the batch task U.
        /// </summary>
        /// <param name="batchTack">Batch tack.</param>
        public void RefreshBatchTaskUI(BatchTask batchTack, TaskStatusEnum status)
        {
            // CancelledByOther overrides every item's status; any other status leaves item
            // statuses as they are and inserts a database row for each item not marked as a retry.
            // Each item is published either way. A null batch or null item list does nothing.
            if (batchTack != null && batchTack.Items != null)
            {
                foreach (var item in batchTack.Items)
                {
                    if (status == TaskStatusEnum.CancelledByOther)
                    {
                        item.Status = TaskStatusEnum.CancelledByOther;
                    }
                    else if (!item.IsRetry)
                    {
                        AirFileTransferDB.ShareInstance.InsertFileTransfer(item);
                    }

                    RaiseTaskUpdate(item);
                }
            }
        }

        /// <summary>
        /// Passing Wait selects the insert branch, so this overload records and publishes the batch
        /// items without changing their statuses.
        /// </summary>
        public void RefreshBatchTaskUI(BatchTask batchTack)
        {
            RefreshBatchTaskUI(batchTack, TaskStatusEnum.Wait);
        }


        /// <summary>
        /// Starts a TaskAction that is neither bound to a device collection nor subscribed to
        /// TaskUpdateHandler, so its status changes do not pass through this manager.
        /// </summary>
        public void StartAction(TaskInfo task)
        {
            TaskAction taskAction = new TaskAction(task);
            taskAction.Socket = this.Socket;
            taskAction.Start();
        }

        /// <summary>
        /// Reset the specified task.
        /// </summary>
        /// <param name="task">Task.</param>
        public void ReSet(TaskInfo task)
        {
            // Restarts a task. Exceptions are logged and swallowed.
            try
            {
                // A Nearby task that never passed batch verification is resent inside a new
                // single-task batch instead of being restarted directly; it waits in Wait until
                // that batch is started.
                if (task.TransferFrom == AirTransferFrom.Nearby && !task.HasBatchVerify)
                {
                    task.IsRetry = true;
                    BatchTask batch = new BatchTask();
                    // The batch identity is the current Unix time in milliseconds as a string,
                    // which gives it a key in waitingDict distinct from earlier batches.
                    batch.Identity = DateTimeHelper.CurrentUnixMilliseconds.ToString();
                    batch.Socket = this.Socket;
                    batch.Device = task.Device;
                    batch.TransferFrom = AirTransferFrom.Nearby;
                    batch.Add(task);

                    task.Status = TaskStatusEnum.Wait;

                    if (batch.Count > 0)
                    {
                        ShareInstance.Add(batch);
                        batch.SendVerifyThread(true, false);
                    }
                    return;
                } // end if (task.TransferFrom == AirTransferFrom.Nearby && !task.HasBatchVerify)

                // Other tasks are cleared and flagged as retries, then either bound again or reset
                // inside their existing collection entry.
                task.Clear();
                task.IsRetry = true;

                TaskActionCollection collection = GetCollection(task.Device.DeviceID);
                if (!collection.ContainsKey(task.Identify))
                {
                    BindTaskAction(task);
                }
                else
                {
                    collection.ReSet(task);
                }

                // Downloads restart immediately; uploads are only published, and the timer picks
                // them up once their device has a free slot.
                if (task.IsDownload)
                {
                    StartDownload(task);
                }
                else
                {
                    RaiseTaskUpdate(task);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[TransferManger] ReSet");
            }
        }

        /// <summary>
        /// Continue the specified task.
        /// </summary>
        /// <param name="task">Task.</param>
        public void Continue(TaskInfo task)
        {
            // A busy task gives back its device slot before being cleared and set to Start, so the
            // device's TaskCount is not left one too high.
            if (task.IsBusy)
            {
                task.Device.TaskCount--;
            }
            Log.Debug("[TransferManger] $ {0} -{1} - {2}", task.FileName, task.Device.DeviceID, task.Device.TaskCount);
            task.Clear();
            task.Status = TaskStatusEnum.Start;
            RaiseTaskUpdate(task);
        }

        /// <summary>
        /// Starts the download.
        /// </summary>
        /// <param name="task">Task.</param>
        public void StartDownload(TaskInfo task)
        {
            // Reuses the bound action if there is one; otherwise it builds an unbound action that
            // reports to TaskUpdateHandler but is absent from the collection, so the
            // collection-specific handling does not run for it.
            TaskAction taskAction = GetCollection(task.Device.DeviceID).GetValue(task.Identify);
            if (taskAction == null)
            {
                taskAction = new TaskAction(task);
                taskAction.Socket = this.Socket;
                taskAction.TaskUpdate -= TaskUpdateHandler;
                taskAction.TaskUpdate += TaskUpdateHandler;
            }
            // Downloads start here without the timer, since the timer only selects uploads.
            taskAction.Start();
        }

        /// <summary>
        /// Cancels a task on one of two paths: waiting batch tasks are cancelled by state alone,
        /// and all others go through their TaskAction.
        /// </summary>
        public void Cancel(TaskInfo task, bool updateBatchTask = false)
        {
            // Any task that has left Wait is flagged as having a cancel in progress before either
            // path runs.
            if (task.Status != TaskStatusEnum.Wait)
            {
                task.IsCancelRunning = true;
            }

            // A batch task still in Wait has nothing running, so it is only flagged, set to Cancel
            // and published, and its receive-list copy gets the same status.
            if (!task.BatchIdentity.IsEmpty() && task.Status == TaskStatusEnum.Wait)
            {
                task.IsCancelled = true;
                task.Status = TaskStatusEnum.Cancel;
                TaskUpdateHandler(task, EventArgs.Empty);

                TaskInfo taskInfo = GetReceiveTask(task.Identify);
                if (taskInfo != null)
                {
                    taskInfo.Status = task.Status;
                }

                // Cancelled waiting downloads are recorded so that CheckRemoveRecv reports them.
                if (task.IsDownload)
                {
                    AddRemoveRecv(task.Identify);
                }

                if (updateBatchTask)
                {
                    // Values is copied with ToList before searching. The batch status reported is
                    // Wait if another waiting batch for the same device still has a waiting item,
                    // otherwise Cancel.
                    var otherBatchTask = waitingDict.Values.ToList().Find((aa) =>
                    {
                        return aa.Device.Equals(task.Device) && aa.Items.Find((bb) => bb.Status == TaskStatusEnum.Wait) != null;
                    });

                    if (otherBatchTask != null)
                    {
                        BatchTaskUpdateHandler(otherBatchTask.Device, TaskStatusEnum.Wait);
                    }
                    else
                    {
                        BatchTaskUpdateHandler(task.Device, TaskStatusEnum.Cancel);
                    }
                }
            }
            else
            {
                // A bound action is cancelled and its own update then flows back through
                // TaskUpdateHandler; without one, the task is set to Cancel and published here
                // directly.
                TaskAction taskAction = GetCollection(task.Device.DeviceID).GetValue(task.Identify);
                if (taskAction != null)
                {
                    taskAction.Cancel();
                }
                else
                {
                    task.Status = TaskStatusEnum.Cancel;
                    TaskUpdateHandler(task, EventArgs.Empty);

                    if (task.TaskAction != null)
                    {
                        task.TaskAction.Cancel();
                    }

                    //任务被取消
                    TaskInfo taskInfo = GetReceiveTask(task.Identify);
                    if (taskInfo != null)
                    {
                        taskInfo.Status = task.Status;
                    }
                } // end if (taskAction != null)
            }
        }

        /// <summary>
        /// Cancels every bound action of the device from last to first, then every item of each
        /// waiting batch for that device, removes those batches and reports Cancel once per batch.
        /// </summary>
        public void CancelAllWithDevice(AirDevice dev)
        {
            TaskActionCollection collection = GetCollection(dev.DeviceID);

            for (var i = collection.Count - 1; i >= 0; i--)
            {
                var taskAction = collection[i];
                Cancel(taskAction.Task);
            }

            // Copying Values with ToList lets the loop below remove batches from waitingDict
            // without changing the dictionary while it is being enumerated.
            var batchList = waitingDict.Values.ToList().FindAll((aa) =>
            {
                return aa.Device.Equals(dev);
            });

            if (batchList != null)
            {
                for (var i = batchList.Count - 1; i >= 0; i--)
                {
                    var batch = batchList[i];
                    for (var j = batch.Count - 1; j >= 0; j--)
                    {
                        TaskInfo task = batch.Items[j];
                        Cancel(task);
                    }
                    waitingDict.Remove(batch.Identity);
                    BatchTaskUpdateHandler(batch.Device, TaskStatusEnum.Cancel);
                } // end for
            }
        }

        /// <summary>
        /// Sets the fail.
        /// </summary>
        /// <param name="task">Task.</param>
        public void SetFail(TaskInfo task)
        {
            // Only a task bound in its device collection is marked Failed and passed through the
            // handler; an unbound task is left unchanged.
            TaskActionCollection collection = GetCollection(task.Device.DeviceID);
            if (collection.ContainsKey(task.Identify))
            {
                task.Status = TaskStatusEnum.Failed;
                TaskUpdateHandler(task, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether exists wait task.
        /// </summary>
        /// <returns><c>true</c>, if has wait task was existsed, <c>false</c> otherwise.</returns>
        /// <param name="strDeviceId">String device identifier.</param>
        public bool HasWaitTask(string strDeviceId)
        {
            // True if any action in the device's collection has Wait status; for an unknown device
            // this registers an empty collection and returns false.
            TaskActionCollection collection = GetCollection(strDeviceId);
            return collection.ExistsStatus(TaskStatusEnum.Wait);
        }

        /// <summary>
        /// Delete the specified task.
        /// </summary>
        /// <param name="task">Task.</param>
        public void Delete(TaskInfo task)
        {
            // Setting IsDeleting first keeps ReleaseBusyTask from counting this task as completed
            // when the cancel below frees its slot.
            task.IsDeleting = true;

            // A waiting batch download is also recorded so that CheckRemoveRecv reports it.
            if (!task.BatchIdentity.IsEmpty() && task.Status == TaskStatusEnum.Wait && task.IsDownload)
            {
                AddRemoveRecv(task.Identify);
            }


            TaskActionCollection collection = GetCollection(task.Device.DeviceID);
            if (collection != null && collection.ContainsKey(task.Identify))
            {
                Cancel(task);
            }

            // The Deleted status makes RaiseTaskUpdate drop the task from the receive list before
            // listeners are notified; then the database row is deleted.
            task.Status = TaskStatusEnum.Deleted;
            RaiseTaskUpdate(task);
            RemoveReceiveTask(task.Identify);

            AirFileTransferDB.ShareInstance.DeleteFileTransfer(task.Identify);
        }

        /// <summary>
        /// Looks up by the numeric id through the device's collection, which is created if the
        /// device is unknown.
        /// </summary>
        public bool CheckExistsCloudTask(string deviceId, int id)
        {
            return GetCollection(deviceId).ExistsId(id);
        }

        /// <summary>
        /// Finds the task.
        /// </summary>
        /// <returns>The task.</returns>
        /// <param name="deviceId">Device identifier.</param>
        /// <param name="identify">Identify.</param>
        public TaskInfo FindTask(string deviceId, string identify)
        {
            // Returns null when the identify is not bound for that device.
            TaskInfo task = null;
            TaskActionCollection collection = GetCollection(deviceId);
            if (collection.ContainsKey(identify))
            {
                task = collection.GetValue(identify).Task;
            }
            return task;
        }

        /// <summary>
        /// Starts at most one upload per device collection on each tick, so each device runs a
        /// single upload at a time.
        /// </summary>
        void TaskTimerHandler(object sender, ElapsedEventArgs e)
        {
            // Stopping first means a slow pass cannot overlap the next Elapsed event, which
            // System.Timers.Timer raises on a thread-pool thread.
            monitorPollingTimer.Stop();
            try
            {
                // Holding the dictionary lock for the whole loop keeps GetCollection from adding a
                // device while the dictionary is being enumerated.
                lock (collectionDictionary)
                foreach (KeyValuePair<string, TaskActionCollection> item in collectionDictionary)
                {
                    var actions = item.Value.Where((aa) =>
                    {
                        // Eligible actions are uploads that are not busy and whose device's
                        // TaskCount is below one. For example, with TaskCount 0 and three queued
                        // uploads, one tick starts the first and raises TaskCount to 1; later
                        // ticks skip this device until ReleaseBusyTask lowers it back to 0.
                        return !aa.Task.IsDownload && !aa.Task.IsBusy && aa.Task.Device.TaskCount < 1;
                    });

                    if (actions.Any())
                    {

                        var ss = actions.ToArray();
                        TaskAction taskAction = ss[0];

                        // A cancelled task is removed from the collection without taking a slot;
                        // otherwise the task is marked busy and the device counter goes up before
                        // the start.
                        if (!taskAction.Task.IsCancelled)
                        {
                            taskAction.Task.IsBusy = true;
                            taskAction.Task.Device.TaskCount++;
                            Log.Debug("[TransferManger] $ {0} -{1} - {2}", taskAction.Task.FileName, taskAction.Task.Device.DeviceID, taskAction.Task.Device.TaskCount);
                        }
                        else
                        {
                            item.Value.RemoveWithKey(taskAction.Task.Identify);
                        }

                        taskAction.Start();
                    } // end if (actions.Any())
                } // end foreach
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[TransferManger] TaskTimerHandler ");
            }
            finally
            {
                monitorPollingTimer.Start();
            } // end finally

        }

        /// <summary>
        /// Central sink for status changes; the sender must be the TaskInfo itself, because it is
        /// cast directly.
        /// </summary>
        void TaskUpdateHandler(object sender, EventArgs e)
        {
            TaskInfo task = (TaskInfo)sender;

            // The timestamp is updated on every status change, not only on completion.
            task.CompletedTime = DateTime.Now;
            // Wait, Start and Connecting are not written to the database; every other status is
            // written before the status handling below.
            if (task.Status != TaskStatusEnum.Wait &&
                task.Status != TaskStatusEnum.Start &&
                task.Status != TaskStatusEnum.Connecting)
            {
                //更新任务状态
                if (!task.IsDownload && task.IsCloud && task.Status == TaskStatusEnum.Completed)
                {
                    // A completed cloud upload is given an expiry seven days from now before it is
                    // saved.
                    task.ExpireTime = DateTime.Now.AddDays(7);
                }
                AirFileTransferDB.ShareInstance.UpdateFileTransfer(task);
            }

            Log.Debug("[TransferManger] TaskUpdateHandler {0}", task.ToString());

            TaskActionCollection collection = GetCollection(task.Device.DeviceID);

            // The removal, slot and commit handling below applies only to tasks bound in their
            // device collection.
            if (collection.ContainsKey(task.Identify))
            {
                bool shouldCommit = true;
                switch (task.Status)
                {
                    // Finished or cancelled tasks leave the collection and free their device slot.
                    case TaskStatusEnum.Completed:
                    case TaskStatusEnum.Cancel:
                    case TaskStatusEnum.CancelledByOther:
                        collection.RemoveWithKey(task.Identify);
                        ReleaseBusyTask(task, collection);
                        break;
                    // These failures free the slot but keep the entry, so ReSet can use the
                    // existing collection entry through collection.ReSet.
                    case TaskStatusEnum.Failed:
                    case TaskStatusEnum.NotPermissions:
                    case TaskStatusEnum.NotRemoteAccess:
                        ReleaseBusyTask(task, collection);
                        break;
                    case TaskStatusEnum.SocketFailed:
                    case TaskStatusEnum.LengthLimit:
                        // For Nearby transfers, socket and length errors are reported as a plain
                        // Failed unless the cause was lack of space; the entry stays in the
                        // collection, and a task made Failed frees its device slot as Failed does.
                        if (task.TransferFrom == AirTransferFrom.Nearby && !task.NotEnoughSpace)
                        {
                            task.Status = TaskStatusEnum.Failed;
                            ReleaseBusyTask(task, collection);
                        }
                        break;
                    // Statuses not listed above are not passed to TaskCommit.
                    default:
                        shouldCommit = false;
                        break;
                }

                //完成状态存到数据库
                if (shouldCommit && task.Type != TaskTypeEnum.Text)
                    TaskCommit.Shares.Add(task);

                // The failure flag is set on the collection and is not cleared anywhere in this
                // class.
                if (task.Status == TaskStatusEnum.Failed || task.Status == TaskStatusEnum.NotPermissions || task.Status == TaskStatusEnum.NotRemoteAccess)
                {
                    collection.HasFailure = true;
                }

                if (task.Status == TaskStatusEnum.Completed)
                {
                    task.SetComplete();
                }

                // Raised after the collection has been updated, so device listeners see the
                // removals and counters from this update.
                if (TaskUpdateForDevice != null)
                    TaskUpdateForDevice(task, collection);

                collection.Refresh();

            } // end if (collection.Contains(task.Identify))

            // A cancel on a device with no waiting actions left resets TaskCount to 0.
            if (task.Status == TaskStatusEnum.Cancel)
            {
                if (!HasWaitTask(task.Device.DeviceID)) {
                    task.Device.TaskCount = 0;
                }
            }

            // A cancelled cloud download is cleared and written to the database again after the
            // earlier write.
            if (task.IsCloud && task.IsDownload && task.Status == TaskStatusEnum.Cancel)
            {
                task.Clear();
                AirFileTransferDB.ShareInstance.UpdateFileTransfer(task);
            }

            RaiseTaskUpdate(task);
        }

        /// <summary>
        /// Only a task that took a slot in the timer (IsBusy) gives one back; every released task
        /// that is not being deleted, including Failed ones, raises CompletedTaskCount.
        /// </summary>
        void ReleaseBusyTask(TaskInfo task, TaskActionCollection collection)
        {
            if (task.IsBusy)
            {
                task.Device.TaskCount--;
                if (!task.IsDeleting)
                {
                    collection.CompletedTaskCount++;
                }
                Log.Information("[TransferManger] Remove With Key -{0}-{1}-{2}-{3}-{4}", task.FileName, task.Device.DeviceID, task.Device.TaskCount, task.Status, task.IsBusy);
            }
        }

        /// <summary>
        /// Completed and Deleted tasks leave the receive list before listeners are notified;
        /// TaskUpdate is raised only when it has subscribers.
        /// </summary>
        void RaiseTaskUpdate(TaskInfo task)
        {
            if (task.Status == TaskStatusEnum.Completed || task.Status == TaskStatusEnum.Deleted)
            {
                RemoveReceiveTask(task.Identify);
            }

            if (TaskUpdate != null)
            {
                TaskUpdate(task, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises BatchTaskUpdate only when it has subscribers.
        /// </summary>
        void BatchTaskUpdateHandler(AirDevice dev, TaskStatusEnum staus)
        {
            if (BatchTaskUpdate != null)
            {
                BatchTaskUpdate(dev, staus);
            }
        }
    }

    public static class AirCommon
    {
        public static Byte[] Get_New_Key
        {
            get
            {
                return Common.Get_Persion_Key;
            }
        }

        public static String RgbKeyString
        {
            get
            {
                return Common.RgbKeyString;

            }
        }

        public static Byte[] RgbKey
        {
            get
            {
                // A new array of the UTF-8 bytes of the same string RgbKeyString returns is built
                // on each call.
                return System.Text.Encoding.UTF8.GetBytes(Common.RgbKeyString);
            }
        }

        /// <summary>
        /// Takes the first eight hex digits of a new GUID and parses them as base 16, so results
        /// fall between 0 and 4294967295; for example "1a2b3c4d" gives "439041101".
        /// </summary>
        public static string CreatePid()
        {
            return Convert.ToInt64(Guid.NewGuid().ToString("n").Substring(0, 8), 16).ToString();
        }

        /// <summary>
        /// True in develop mode or when V.txt exists in the documents folder; any I/O error counts
        /// as false.
        /// </summary>
        public static bool IsVerboseLog
        {
            get
            {
                if (IsDevelop)
                {
                    return true;
                }

                bool isVerboseLog = false;
                try
                {
                    isVerboseLog = System.IO.File.Exists(Path.Combine(Folder.DocumentFolder, "V.txt"));
                }
                catch
                {
                }

                return isVerboseLog;
            }
            // Creates or deletes V.txt to match the value, and swallows errors; calling Close on
            // the stream from File.Create releases the handle so the file is not kept open.
            set
            {
                try
                {
                    string verboseFile = Path.Combine(Folder.DocumentFolder, "V.txt");
                    if (value)
                    {
                        if (!System.IO.File.Exists(verboseFile))
                        {
                            File.Create(verboseFile).Close();
                        }
                    }
                    else
                    {
                        if (System.IO.File.Exists(verboseFile))
                        {
                            System.IO.File.Delete(verboseFile);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// True when the D.txt file found through ResourcesHelper exists; the returned variable is
        /// named after verbose logging, but this property checks only D.txt. Errors count as false.
        /// </summary>
        public static bool IsDevelop
        {
            get
            {
                bool isVerboseLog = false;
                try
                {
                    isVerboseLog = System.IO.File.Exists(ResourcesHelper.GetFile("Database", "D.txt"));
                }
                catch
                {
                }

                return isVerboseLog;
            }
        }

        /// <summary>
        /// True when AU.txt exists, resolved with ResourcesHelper from the documents folder; errors
        /// count as false.
        /// </summary>
        public static bool IsAutoChannel
        {
            get
            {
                bool isAutoChanneLog = false;
                try
                {
                    isAutoChanneLog = System.IO.File.Exists(ResourcesHelper.GetFile(Folder.DocumentFolder, "AU.txt"));
                }
                catch
                {
                }

                return isAutoChanneLog;
            }
        }

        /// <summary>
        /// Holding the player in a static field keeps it referenced while it plays; each call
        /// replaces the previous reference.
        /// </summary>
        private static AVFoundation.AVAudioPlayer currentPlayer;

        /// <summary>
        /// The finishedPlaying callback is never attached. The player is kept in a static field so
        /// playback outlives this method.
        /// </summary>
        public static void PlaySound(string soundFile, EventHandler<AVFoundation.AVStatusEventArgs> finishedPlaying = null)
        {
            try
            {
                // The autorelease pool releases objects that native calls autorelease while the
                // player is being set up; a failure to load or play is logged and not rethrown.
                using (new Foundation.NSAutoreleasePool())
                {
                    AVFoundation.AVAudioPlayer player = AVFoundation.AVAudioPlayer.FromUrl(Foundation.NSUrl.FromFilename(soundFile));
                    currentPlayer = player;
                    player.Volume = 1.0f;
                    player.Play();
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "");
            }
        }
    }
}
