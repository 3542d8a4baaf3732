/*
 * Runs delegates on named background threads and keeps a registry, so callers can look up,
 * interrupt, abort or replace a thread by its name. ThreadManager.Shares is the one process-wide
 * instance. Start launches a wrapped thread without registering it. Add puts the item in
 * _threadItems before starting it, and the thread removes its own entry when its delegate ends
 * unless it was aborted. Names are matched with Name.Compare, and changes to the list lock on the
 * list itself.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Foundation;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Holds one thread and the flags the manager checks: CanAbort filters bulk aborts, and IsAbort
    /// tells the thread's cleanup that the manager already handles removal.
    /// </summary>
    public class ThreadItem
    {
        public Thread Thread { get; set; } = null;
        public string Name { get; set; } = "";
        public bool CanAbort { get; set; } = true;
        public bool IsAbort { get; set; } = false;

        /// <summary>
        /// Each shorter overload ends in the last constructor with start set to true, so the thread
        /// runs at once unless start false is passed explicitly.
        /// </summary>
        public ThreadItem(ThreadStart threadStart) : this("", true, threadStart)
        {
        }

        public ThreadItem(string name, ThreadStart threadStart) : this(name, true, threadStart)
        {
        }

        public ThreadItem(string name, bool canAbort, ThreadStart threadStart) : this(name, canAbort, threadStart, true)
        {
        }

        public ThreadItem(string name, bool canAbort, ThreadStart threadStart, ThreadPriority priority) : this(name, canAbort, threadStart, true, priority)
        {
        }

        /// <summary>
        /// Background threads do not keep the process alive. Any exception from creating or
        /// starting the thread is logged and swallowed, which can leave Thread null or unstarted;
        /// the caller still gets an object.
        /// </summary>
        public ThreadItem(string name, bool canAbort, ThreadStart threadStart, bool start, ThreadPriority priority = ThreadPriority.Normal)
        {
            try
            {
                this.Name = name;
                this.CanAbort = canAbort;
                this.Thread = new Thread(threadStart)
                {
                    Name = name, 
                    IsBackground = true, 
                };
                this.Thread.Priority = priority;
                if (start)
                {
                    this.Thread.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ThreadItem");
            }
        }

        public bool IsAlive
        {
            get
            {
                return LocalizationExtensions.IsALiveExt(this.Thread);
            }
        }

        /// <summary>
        /// IsAbort is set before aborting so a delegate wrapped by ThreadManager.Add sees it in its
        /// finally block and does not remove itself from the registry.
        /// </summary>
        public void Abort()
        {
            this.IsAbort = true;
            LocalizationExtensions.AbortExt(this.Thread);
        }

        public void AbortWithJoin()
        {
            this.IsAbort = true;
            LocalizationExtensions.AbortWithJoinExt(this.Thread);
        }

        /// <summary>
        /// For items built with start false; a null Thread is skipped, and starting an already
        /// started thread throws ThreadStateException, which is logged here rather than thrown.
        /// </summary>
        public void Start()
        {
            try
            {
                if (Thread != null)
                {
                    Thread.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Thread Start");
            }
        }
    }

    
    public class ThreadManager : NSObject
    {
        /// <summary>
        /// Registry of threads started through Add, also used as the lock object; Monitor locks are
        /// reentrant, so RemoveAll can run while Add already holds the lock.
        /// </summary>
        private readonly List<ThreadItem> _threadItems = new List<ThreadItem>();
        private static ThreadManager _sharesThreadManager = null;
        private readonly static object _lock = new object();
        /// <summary>
        /// Double-checked locking on _lock, so concurrent first reads create only one instance.
        /// </summary>
        public static ThreadManager Shares
        {
            get
            {
                if (_sharesThreadManager == null)
                {
                    lock (_lock)
                    {
                        if (_sharesThreadManager == null)
                        {
                            _sharesThreadManager = new ThreadManager();
                        }
                    }
                }
                return _sharesThreadManager;
            }
        }

        private List<ThreadItem> ThreadItems
        {
            get
            {
                return this._threadItems;
            }
        }

        public ThreadItem Start(string name, ThreadStart threadStart, Action afterAction = null, ThreadPriority priority = ThreadPriority.Normal)
        {
            return this.Start(name, true, threadStart, afterAction, priority);
        }

        /// <summary>
        /// The thread is never added to the registry, so GetItem, Abort and IsAlive by name will
        /// not find it. Delegate exceptions are logged, ThreadAbortException is swallowed silently,
        /// and afterAction runs on the worker thread whether the delegate finished, failed or was
        /// aborted.
        /// </summary>
        public ThreadItem Start(string name, bool canAbort, ThreadStart threadStart, Action afterAction = null, ThreadPriority priority = ThreadPriority.Normal)
        {
            
            return new ThreadItem(name, canAbort, () =>
            {
                try
                {
                    threadStart.Invoke();
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, name);
                }
                finally
                {
                    afterAction?.Invoke();
                }
                
            }, priority);
            
            
        }

        public ThreadItem GetItem(string name)
        {
            return ThreadItems.Find(a => a != null && a.Name.Compare(name));
        }

        /// <summary>
        /// Interrupts only a thread that is currently in WaitSleepJoin, for example blocked in
        /// Sleep or Join. A running thread therefore gets no pending interrupt that would fire at
        /// its next blocking call. The lookup goes through the shared instance.
        /// </summary>
        public void Interrupt(string threadName)
        {
            try
            {
                var item = Shares.GetItem(threadName);
                if (item != null && (item.Thread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == System.Threading.ThreadState.WaitSleepJoin)
                {
                    item.Thread.Interrupt();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Interrupt");
            }
        }

        /// <summary>
        /// If a thread with the same name is alive, that item is returned and threadStart never
        /// runs; a dead entry with that name is dropped first.
        /// </summary>
        public ThreadItem Add(string name, bool canAbort, ThreadStart threadStart, Action afterAction = null)
        {
            ThreadItem result = null;
            lock (this._threadItems)
            {
                try
                {
                    var item = ThreadItems.Find(a => a != null && a.Name.Compare(name));
                    if (item != null)
                    {
                        if (item.IsAlive)
                        {
                            return item;
                        }
                        else
                        {
                            RemoveAll(name);
                        }
                    }
                    
                    // Created with start false and started only after assignment and registration;
                    // the lambda captures the item variable, so its finally block sees this new
                    // ThreadItem.
                    item = new ThreadItem(name, canAbort, () =>
                    {
                        try
                        {
                            threadStart.Invoke();
                        }
                        catch (ThreadAbortException t)
                        {
                            Log.Warning(t, "Abort: " + name);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, name);
                        }
                        finally
                        {
                            // Self-removal keeps finished threads out of the registry; after Abort
                            // or AbortWithJoin the caller removes the entry instead. Add holds the
                            // list lock until Start returns, so a delegate that ends at once waits
                            // in RemoveAll until Add is done.
                            if (item != null && !item.IsAbort)
                            {
                                RemoveAll(name);
                            }
                            afterAction?.Invoke();
                        }

                    }, false);
                    
                    if (item != null)
                    {
                        ThreadItems.Add(item);
                        item.Start();
                    }
                    result = item;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Add Thread");
                }
            }
            return result;
        }

        public ThreadItem Add(string name, ThreadStart threadStart, Action afterAction = null)
        {
            return Add(name, true, threadStart, afterAction);
        }

        public ThreadItem Add(string name, ThreadStart threadStart, bool replace)
        {
            return Add(name, true, threadStart, replace);
        }

        /// <summary>
        /// With replace true, an existing item is aborted if alive and removed, so the inner Add
        /// always starts a new thread. With replace false, an alive item of that name is returned
        /// unchanged. No afterAction is passed on.
        /// </summary>
        public ThreadItem Add(string name, bool canAbort, ThreadStart threadStart, bool replace)
        {
            ThreadItem res = null;
            try
            {
                var item = ThreadItems.Find(a => a != null && a.Name.Compare(name));
                if (item != null && replace)
                {
                    if (item.IsAlive)
                    {
                        item.Abort();
                    }
                    RemoveAll(name);
                }
                res = Add(name, canAbort, threadStart);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Abort");
            }
            return res;
        }

        /// <summary>
        /// Aborts the named thread whatever its CanAbort value, then removes every entry with that
        /// name; fromModule appears only in the log.
        /// </summary>
        public void Abort(string name, string fromModule = "")
        {
            try
            {
                Log.Debug("Abort {0} {1}", name, fromModule);
                var item = this._threadItems.Find(a=> a != null && a.Name.Compare(name));
                if (item != null)
                {
                    if (item.IsAlive)
                    {
                        item.Abort();
                    }
                    RemoveAll(name);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Debug(ex, string.Format("AbortThread: {0}", name));
            }
        }

        public void AbortWithJoin(string name)
        {
            try
            {
                var item = this._threadItems.Find(a => a != null && a.Name.Compare(name));
                if (item != null)
                {
                    if (item.IsAlive)
                    {
                        item.AbortWithJoin();
                    }
                    RemoveAll(name);
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, string.Format("AbortThread: {0}", name));
            }
        }
        /// <summary>
        /// Only alive items with CanAbort whose name starts with startWith, ignoring case, are
        /// aborted, but every prefixed entry is removed, so non-abortable threads keep running
        /// untracked. An empty startWith matches all names.
        /// </summary>
        public void AbortAll(string startWith)
        {
            try
            {
                lock (this._threadItems)
                {
                    ThreadItems.ForEach(thd => 
                    {
                        if (thd != null && thd.Name.StartsWith(startWith, StringComparison.OrdinalIgnoreCase) && thd.CanAbort && thd.IsAlive)
                        {
                            thd.Abort();
                        }
                    });
                    ThreadItems.RemoveAll(a => a != null && a.Name.StartsWith(startWith, StringComparison.OrdinalIgnoreCase));
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, string.Format("AbortAll: {0}", startWith));
            }
        }

        public bool IsAlive(string name)
        {
            var res = false;
            try
            {
                var item = ThreadItems.Find(a => a != null && a.Name.Compare(name));
                if (item != null && item.IsAlive)
                {
                    res = true;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "IsAlive");
            }
            return res;
        }

        /// <summary>
        /// Only CanAbort items are aborted, yet the whole list is cleared.
        /// </summary>
        public void AbortAll()
        {
            try
            {
                if (ThreadItems.Count > 0)
                {
                    lock (this._threadItems)
                    {
                        ThreadItems.ForEach(thd =>
                        {
                            if (thd != null && thd.CanAbort && thd.IsAlive)
                            {
                                thd.Abort();
                            }
                        });
                        ThreadItems.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "AbortAll");
            }
        }

        public bool Exists(string name)
        {
            var res = false;
            try
            {
                res = ThreadItems.Exists(a => a != null && a.Name.Compare(name));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Exists");
            }
            return res;
        }

        /// <summary>
        /// Removes every matching entry, not just the first, so duplicate names go together.
        /// </summary>
        private void RemoveAll(string name)
        {
            try
            {
                lock (this._threadItems)
                {
                    ThreadItems.RemoveAll(item => item != null && item.Name.Compare(name));
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, string.Format("RemoveAll: {0}", name));
            }
        }
    }
}
