/*
 * Wraps background threads in named items and tracks them in a shared registry keyed by name. Add
 * starts at most one live thread per name and returns the existing item if it is still running. A
 * wrapper around the body removes its own entry when the body ends, unless the item was marked
 * aborted. Abort, AbortWithJoin and the AbortAll overloads set IsAbort, call the extension abort
 * methods and drop entries. Start makes threads that are never registered. Add, Remove and
 * AbortAll lock the list, while GetItem, Exists, IsAlive and the single-name aborts read it
 * without the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Foundation;
using System.Security.Cryptography;
using SeldeVia;

namespace GarroVik
{
    public class ThreadItem
    {
        public Thread Thread { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Only the AbortAll overloads check this; Abort(name) and AbortWithJoin(name) stop a
        /// thread regardless.
        /// </summary>
        public bool CanAbort { get; set; }
        /// <summary>
        /// Set before an abort request. The registry's wrapper reads it to skip removing the entry
        /// by name.
        /// </summary>
        public bool IsAbort { get; set; }

        public ThreadItem(ThreadStart threadStart)
            : this("", true, threadStart)
        {
        }

        public ThreadItem(string name, ThreadStart threadStart)
            : this(name, true, threadStart)
        {
        }

        public ThreadItem(string name, bool canAbort, ThreadStart threadStart)
            : this(name, canAbort, threadStart, true, ThreadPriority.Normal)
        {
        }

        public ThreadItem(string name, bool canAbort, ThreadStart threadStart, ThreadPriority priority)
            : this(name, canAbort, threadStart, true, priority)
        {
        }

        /// <summary>
        /// Threads are background threads, so they do not keep the process alive at exit. If
        /// construction throws, the error is logged and Thread may stay null.
        /// </summary>
        public ThreadItem(string name, bool canAbort, ThreadStart threadStart, bool start, ThreadPriority priority = ThreadPriority.Normal)
        {
            try
            {
                this.Name = name;
                this.CanAbort = canAbort;

                Thread = new Thread(threadStart) { Name = name, IsBackground = true };
                Thread.Priority = priority;
                // Passing false lets a caller register the item before the body can run, which
                // ThreadManager.Add relies on.
                if (start)
                {
                    Thread.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ThreadItem(name,canAbort,threadStart,start)");
            }
        }

        public bool IsAlive
        {
            get
            {
                return Thread.IsALiveExt();
            }
        }

        public void Abort()
        {
            IsAbort = true;
            Thread.AbortExt();
        }

        public void AbortWithJoin()
        {
            IsAbort = true;
            Thread.AbortWithJoinExt();
        }

        /// <summary>
        /// Starting a thread that is already started throws ThreadStateException, which is logged
        /// here.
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
                Log.Warning(ex, "Start");
            }
        }
    }

    public class ThreadManager : NSObject
    {
        //Singleton begin
        static ThreadManager _instance = null;
        static readonly object _locker = new object();
        public static ThreadManager Shares
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        if (_instance == null)
                        {
                            _instance = new ThreadManager();
                        }
                    }
                }
                return _instance;
            }
        }

        public ThreadItem Start(string name, ThreadStart threadStart, Action afterAction = null, ThreadPriority priority = ThreadPriority.Normal)
        {
            return Start(name, true, threadStart, afterAction, priority);
        }

        /// <summary>
        /// Makes a thread that starts at once but is never added to the registry, so GetItem, Abort
        /// and Exists cannot find it by name. ThreadAbortException ends the body quietly, and other
        /// exceptions are logged with the thread name. afterAction still runs in the finally block
        /// in both cases.
        /// </summary>
        public ThreadItem Start(string name, bool canAbort, ThreadStart threadStart, Action afterAction = null, ThreadPriority priority = ThreadPriority.Normal)
        {
            ThreadStart realThreadStart = () =>
            {
                try
                {
                    threadStart();
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, name);
                }
                finally
                {
                    if (afterAction != null)
                    {
                        afterAction();
                    }
                }
            };

            ThreadItem item = new ThreadItem(name, canAbort, realThreadStart, priority);
            return item;
        }

        readonly List<ThreadItem> _lstThreads = new List<ThreadItem>();

        private List<ThreadItem> threads
        {
            get
            {
                return _lstThreads;
            }
        }

        //just find
        public ThreadItem GetItem(string name)
        {
            // Returns the first item whose name matches, or null. Finished threads stay findable
            // until their entry is removed.
            return threads.Find(a => {
                return a != null && a.Name.Compare(name);
            });
        }

        public void Interrupt(string threadName)
        {
            try
            {
                ThreadItem thdItem = ThreadManager.Shares.GetItem(threadName);
                // Interrupts only a thread blocked in wait, sleep or join. Interrupting a running
                // thread would instead raise ThreadInterruptedException at its next blocking call.
                if (thdItem != null && (thdItem.Thread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == System.Threading.ThreadState.WaitSleepJoin)
                {
                    thdItem.Thread.Interrupt();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Interrupt");
            }
        }

        /// <summary>
        /// Under the list lock, a live thread with the same name is returned instead of starting a
        /// second one. A finished thread with that name is removed first.
        /// </summary>
        public ThreadItem Add(string name, bool canAbort, ThreadStart threadStart, Action afterAction = null)
        {
            ThreadItem thd = null;
            lock (_lstThreads)
            {
                try
                {
                    thd = threads.Find(a =>
                    {
                        return a != null && a.Name.Compare(name);
                    });

                    if (thd != null)
                    {
                        if (thd.IsAlive)
                        {
                            return thd;
                        }
                        else
                        {
                            // Remove takes the same lock again; this works because Monitor locks
                            // are re-entrant on the owning thread.
                            Remove(name);
                        }
                    }

                    // The lambda captures the thd variable, not its current value. By the time the
                    // body runs, thd has been reassigned to the new item, so the finally block
                    // checks the new item's IsAbort.
                    ThreadStart realThreadStart = () =>
                    {
                        try
                        {
                            threadStart();
                        }
                        catch (ThreadAbortException abortEx)
                        {
                            Log.Warning(abortEx, "ThreadAbortException." + name);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, name);
                        }
                        finally
                        {
                            //只有被手动Abort才不需要remove item，否则都移除掉，防止异常导致threads.count过大的情况出现
                            if (thd != null && !thd.IsAbort)
                            {
                                Remove(name);
                            }
                            if (afterAction != null)
                            {
                                afterAction();
                            }
                        }
                    };

                    // Created unstarted and added to the list before Start. The entry therefore
                    // exists before the body can finish and try to remove it.
                    thd = new ThreadItem(name, canAbort, realThreadStart, false);
                    if (thd != null)
                    {
                        threads.Add(thd);
                        thd.Start();
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex,"ThreadManager.Add(name,canAbort,threadStart)");
                }
            }
            return thd;
        }

        /// <summary>
        /// Same as the full Add with canAbort true.
        /// </summary>
        public ThreadItem Add(string name, ThreadStart threadStart, Action afterAction = null)
        {
            return Add(name, true, threadStart, afterAction);
        }

        /// <summary>
        /// Forwards to the replace overload with canAbort true; afterAction is not supported on
        /// this path.
        /// </summary>
        public ThreadItem Add(string name, ThreadStart threadStart, bool replace)
        {
            return Add(name, true, threadStart, replace);
        }

        /// <summary>
        /// With replace, the old thread is marked aborted and dropped before a new one is added (.NET
        /// cannot abort a thread: the old one ends by its own flags). Without replace, this behaves
        /// like the plain Add.
        /// </summary>
        public ThreadItem Add(string name, bool canAbort, ThreadStart threadStart, bool replace)
        {
            ThreadItem thd = null;
            try
            {
                thd = threads.Find(a =>
                {
                    return a != null && a.Name.Compare(name);
                });
                if (thd != null && replace)
                {
                    if (thd.IsAlive)
                    {
                        // Example: if "sync" is alive and replace is true, the old item is flagged
                        // and its entry removed, then a new "sync" starts. When the old body
                        // returns, its wrapper sees IsAbort and does not remove the new entry by
                        // name.
                        thd.IsAbort = true;
                    }
                    Remove(name);
                }

                // Calls the four-argument Add without afterAction. When replace is false and a
                // live thread exists, that call returns the existing item.
                thd = Add(name, canAbort, threadStart);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Warning(ex, "ThreadManager.Add");
            }

            return thd;
        }

        /// <summary>
        /// fromModule is only logged. The entry is removed even when the thread has already
        /// finished.
        /// </summary>
        public void Abort(string name, string fromModule = "")
        {
            try
            {
                Log.Debug("---> ThreadManager.Abort: {0}, from: {1}", name, fromModule);

                ThreadItem thd = _lstThreads.Find(a =>
                {
                    return a != null && a.Name.Compare(name);
                });
                if (thd != null)
                {
                    if (thd.IsAlive)
                    {
                        thd.Abort();
                    }
                    Remove(name);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Debug(ex, string.Format("ThreadManager.Abort:{0}", name));
            }
        }

        /// <summary>
        /// Aborts like Abort, then waits for the thread to finish.
        /// </summary>
        public void AbortWithJoin(string name)
        {
            try
            {
                ThreadItem thd = _lstThreads.Find(a =>
                {
                    return a != null && a.Name.Compare(name);
                });
                if (thd != null)
                {
                    if (thd.IsAlive)
                    {
                        thd.AbortWithJoin();
                    }
                    Remove(name);
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, string.Format("ThreadManager.Abort:{0}", name));
            }
        }

        /// <summary>
        /// The prefix match ignores case, and an empty prefix matches every name. Threads with
        /// CanAbort false are left running but still removed from the list.
        /// </summary>
        public void AbortAll(string startWith)
        {
            try
            {
                lock (_lstThreads)
                {
                    //先执行所有的abort，防止一些依赖文件存储的线程之间的依赖关系出现
                    threads.ForEach(thd =>
                    {
                        if (thd != null && thd.Name.StartsWith(startWith, StringComparison.OrdinalIgnoreCase) && thd.CanAbort && thd.IsAlive)
                        {
                            thd.Abort();
                        }
                    });

                    threads.RemoveAll(a =>
                    {
                        return a != null && a.Name.StartsWith(startWith, StringComparison.OrdinalIgnoreCase);
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, string.Format("ThreadManager.AbortAll:{0}", startWith));
            }
        }

        public bool IsAlive(string name)
        {
            var isAlive = false;
            try
            {
                ThreadItem thd = threads.Find((a) =>
                {
                    return (a != null && a.Name.Compare(name));
                });
                if (thd != null && thd.IsAlive)
                {
                    isAlive = true;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ThreadManager.IsAlive");
            }

            return isAlive;
        }

        /// <summary>
        /// Count is read before taking the lock, so an empty list skips locking. Threads with
        /// CanAbort false keep running, but every entry is cleared.
        /// </summary>
        public void AbortAll()
        {
            try
            {
                if (threads.Count > 0)
                {
                    lock (_lstThreads)
                    {
                        //先执行所有的abort，防止一些依赖文件存储的线程之间的依赖关系出现
                        threads.ForEach((thd) =>
                        {
                            if (thd != null && thd.CanAbort)
                            {
                                if (thd.IsAlive)
                                {
                                    thd.Abort();
                                }
                            }
                        });

                        threads.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "ThreadManager.AbortAll");
            }
        }

        /// <summary>
        /// True for any listed name, even a finished thread whose entry has not been removed yet,
        /// unlike IsAlive(name).
        /// </summary>
        public bool Exists(string name)
        {
            var exists = false;
            try
            {
                exists = threads.Exists((a) =>
                {
                    return (a != null && a.Name.Compare(name));
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ThreadManager.Exists");
            }

            return exists;
        }

        /// <summary>
        /// Removes all entries with a matching name, not just the first.
        /// </summary>
        void Remove(string name)
        {
            try
            {
                lock (_lstThreads)
                {
                    threads.RemoveAll((a) =>
                    {
                        return (a != null && a.Name.Compare(name));
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, string.Format("ThreadManager.Remove:{0}", name));
            }
        }
    }
}
