/*
 * Starts background threads under a name and keeps each one in a static name-to-thread dictionary
 * until its work ends or it is aborted. Start and StartWithPara wrap the caller's delegate so
 * exceptions are logged and the entry is removed when the delegate returns, and they register the
 * thread before starting it. The Abort methods remove the entry first and abort only the thread
 * they got back. A thread that has already finished and removed itself is therefore left alone.
 * Liveness checks by name consult only the dictionary, while checks by Thread also look at the
 * thread's state.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;

namespace quameVik.CoreFoundation
{
    public class ThreadMgr
    {
        /// <summary>
        /// Guards m_DictThread; NowDoThreadOp and AbortAll take this lock.
        /// </summary>
        private static object m_LockObj = new object();
        /// <summary>
        /// Keyed by thread name. An entry exists from just before the thread starts until its
        /// wrapped delegate returns or Abort/AbortAll removes it.
        /// </summary>
        private static Dictionary<string, Thread> m_DictThread = new Dictionary<string, Thread>();

        /// <summary>
        /// Returns the same dictionary instance that the class updates, not a snapshot.
        /// </summary>
        public static Dictionary<string, Thread> DictThread
        {
            get { return ThreadMgr.m_DictThread; }
        }

        private static void WriteTrace(string text)
        {
            string file = Path.Combine(Folder.LogFolder, "Trace_" + DateTime.Now.ToString("yyyyMMdd")) + ".log";
            string content = String.Format("{0}|{1}", DateTime.Now.ToString("MM-dd HH:mm:ss.fff"), text);
        }

        /// <summary>
        /// Gives access to the dictionary for three operations. Get returns a boxed bool telling
        /// whether threadKey is registered. Add stores or replaces the entry and returns the
        /// thread. Remove returns the removed thread, or null when the key is absent. Add with a
        /// null thread changes nothing and returns null. Exceptions are logged and the caller then
        /// receives whatever retVal held.
        /// </summary>
        private static object NowDoThreadOp(ThreadOP threadOp, string threadKey, Thread thread = null)
        {
            object retVal = null;

            string log = String.Format("{0}|threadKey:{1}", threadOp.ToString(), threadKey);
            try
            {
                WriteTrace(log + "|Before");
                lock (m_LockObj)
                {
                    WriteTrace(log + "|GetLock");
                    try
                    {
                        switch (threadOp)
                        {
                            case ThreadOP.Get:
                                {
                                    retVal = ThreadMgr.m_DictThread.ContainsKey(threadKey);
                                    break;
                                }
                            case ThreadOP.Add:
                                {
                                    if (thread != null)
                                    {
                                        // Indexer assignment, so an existing key is overwritten
                                        // instead of throwing.
                                        ThreadMgr.m_DictThread[threadKey] = thread;
                                        retVal = thread;
                                    }
                                    break;
                                }
                            case ThreadOP.Remove:
                                {
                                    if (ThreadMgr.m_DictThread.ContainsKey(threadKey))
                                    {
                                        // The thread argument is ignored here; the thread returned
                                        // is whatever is stored under the key.
                                        thread = ThreadMgr.m_DictThread[threadKey];
                                        ThreadMgr.m_DictThread.Remove(threadKey);

                                        retVal = thread;
                                    }
                                    break;
                                }
                        }
                    }
                    catch (Exception exc)
                    {
                        Utility.LogException(exc, "NowDoThreadOp|exc:");
                    }
                    finally
                    {
                        WriteTrace(log + "|ReleaseLock");
                    }
                }
            }
            catch (Exception exc)
            {
                Utility.LogException(exc, "NowDoThreadOp|outer exc:");
            }
            finally
            {
                WriteTrace(log + "|Do");
            }

            return retVal;
        }

        /// <summary>
        /// Aborts one thread. With backgroudThreadImpl true, the Abort call runs on a new
        /// background thread named "StopThreadImpl_" plus 16 hex digits, so the caller does not
        /// wait for it. With false, it runs on the calling thread. Exceptions from Abort are
        /// written to the console.
        /// </summary>
        private static void StopThread(Thread thd, bool backgroudThreadImpl = true)
        {
            if (thd == null)
            {
                return;
            }

            // Name and state are captured now, before the abort changes the state.
            String strKey = String.Format("{0}|{1}|", thd.Name, thd.ThreadState.ToString());

            if (backgroudThreadImpl)
            {
                Thread doThd = new Thread(delegate ()
                        {
                            WriteTrace(strKey + "|Before");
                            try
                            {
                                thd.Abort();
                            }
                            catch (Exception exc)
                            {
                                Console.WriteLine(exc.ToString());
                            }
                            finally
                            {
                                WriteTrace(strKey + "|After");
                            }
                        });
                doThd.IsBackground = true;
                doThd.Name = String.Format("StopThreadImpl_{0}", Guid.NewGuid().ToString("N").Substring(0, 16));
                doThd.Start();
            }
            else
            {
                WriteTrace(strKey + "|Before");
                try
                {
                    thd.Abort();
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.ToString());
                }
                finally
                {
                    WriteTrace(strKey + "|After");
                }
            }
        }

        public static void Abort(Thread thd)
        {
            try
            {
                if (thd == null)
                {
                    return;
                }

                // The entry is looked up by the thread's name, so a thread that was never
                // registered under that name is not aborted. A null name becomes "", which no
                // registered thread carries because the start methods replace empty names.
                object objRet = NowDoThreadOp(ThreadOP.Remove, thd.Name ?? "", thd);
                // Null means no entry: the thread already finished and removed itself, or it was
                // aborted earlier.
                if (objRet == null)
                {
                    return;
                }

                Thread thdRet = (Thread)objRet;
                StopThread(thdRet);
            }
            catch (Exception exc)
            {
                Utility.LogException(exc, "ThreadMgr::Abort(Thread)");
            }
        }

        public static void Abort(string threadName)
        {
            try
            {
                if (string.IsNullOrEmpty(threadName))
                {
                    return;
                }

                object objRet = NowDoThreadOp(ThreadOP.Remove, threadName, null);
                if (objRet == null)
                {
                    return;
                }

                Thread thd = (Thread)objRet;
                StopThread(thd);
            }
            catch (Exception exc)
            {
                Utility.LogException(exc, "ThreadMgr::Abort(string)");
            }
        }

        /// <summary>
        /// Uses the inline StopThread, so the threads are aborted one after another on the calling
        /// thread.
        /// </summary>
        public static void AbortAll()
        {
            try
            {
                List<Thread> thdList = new List<Thread>();
                // This reads and clears the dictionary under m_LockObj. The threads are copied
                // first because Clear empties the collection the loop enumerates.
                lock (m_LockObj)
                {
                    foreach (Thread thd in ThreadMgr.m_DictThread.Values)
                    {
                        thdList.Add(thd);
                    }

                    ThreadMgr.m_DictThread.Clear();
                }

                foreach (Thread thd in thdList)
                {
                    StopThread(thd, false);
                }
            }
            catch (Exception exc)
            {
                Utility.LogException(exc, "ThreadMgr::AbortAll");
            }
        }

        /// <summary>
        /// Alive here means only that the name is still registered; the thread's state is not
        /// examined.
        /// </summary>
        public static bool CheckThreadIsAlive(string threadName)
        {
            bool retVal = false;

            object objRet = NowDoThreadOp(ThreadOP.Get, threadName, null);
            if (objRet != null && objRet is bool)
            {
                retVal = (bool)objRet;
            }

            return retVal;
        }

        /// <summary>
        /// Inverts CheckThreadIsStop, which does examine the thread's state.
        /// </summary>
        public static bool CheckThreadIsAlive(Thread thd)
        {
            return !CheckThreadIsStop(thd);
        }

        public static bool CheckThreadIsStop(string threadName)
        {
            return !CheckThreadIsAlive(threadName);
        }

        /// <summary>
        /// A thread counts as stopped when it is null, aborted, abort-requested, stopped or
        /// unstarted, or when its name is no longer registered. A thread created with autoStart
        /// false therefore reports stopped until it is started. If an exception is caught, the
        /// result is false.
        /// </summary>
        public static bool CheckThreadIsStop(Thread thd)
        {
            bool retVal = false;

            try
            {
                if (thd == null)
                {
                    retVal = true;
                }
                else
                {
                    if ((thd.ThreadState & System.Threading.ThreadState.Aborted) == System.Threading.ThreadState.Aborted)
                    {
                        retVal = true;
                        return retVal;
                    }

                    if ((thd.ThreadState & System.Threading.ThreadState.AbortRequested) == System.Threading.ThreadState.AbortRequested)
                    {
                        retVal = true;
                        return retVal;
                    }

                    if ((thd.ThreadState & System.Threading.ThreadState.Stopped) == System.Threading.ThreadState.Stopped)
                    {
                        retVal = true;
                        return retVal;
                    }

                    if ((thd.ThreadState & System.Threading.ThreadState.Unstarted) == System.Threading.ThreadState.Unstarted)
                    {
                        retVal = true;
                        return retVal;
                    }

                    // Reached only for a started thread with none of the flags above; it uses the
                    // same name key as registration.
                    if (!((bool)NowDoThreadOp(ThreadOP.Get, thd.Name ?? "", null)))
                    {
                        retVal = true;
                    }
                }
            }
            catch (Exception exc)
            {
                Utility.LogException(exc, "ThreadMgr::CheckThreadIsStop");
            }

            return retVal;
        }

        /// <summary>
        /// Same flow as Start, except para is handed to the handle through Thread.Start(object).
        /// </summary>
        public static Thread StartWithPara(ParameterizedThreadStart handle, object para = null, String threadName = "", bool autoStart = true, ApartmentState apartment = ApartmentState.Unknown, int maxStackSize = -1)
        {
            Thread retVal = null;

            try
            {
                if (handle == null)
                {
                    Utility.LogException("ThreadMgr::StartWithPara| handle is null", "ThreadMgr::StartWithPara| handle is null");
                    return retVal;
                }

                // An empty name, or one already registered, is replaced by "<target type full
                // name>_<method name>_<8 hex digits>". For example, an instance method Run on
                // App.Worker gives "App.Worker_Run_3f2a9c1e". A static method has no Target,
                // giving "_Run_3f2a9c1e".
                if (string.IsNullOrEmpty(threadName) || ThreadMgr.m_DictThread.ContainsKey(threadName))
                {
                    string class_name = string.Empty;
                    string func_name = string.Empty;
                    if (handle.Target != null)
                    {
                        class_name = handle.Target.GetType().FullName;
                    }
                    if (handle.Method != null)
                    {
                        func_name = handle.Method.Name;
                    }
                    threadName = String.Format("{0}_{1}_{2}", class_name, func_name, Guid.NewGuid().ToString("N").Substring(0, 8));
                }

                // Copy of the final name for the wrapper closure, so it logs and deregisters under
                // the name actually registered.
                string strThreadName = threadName;

                ParameterizedThreadStart newHandle = delegate (object state)
                {
                    try
                    {
                        handle.Invoke(state);
                    }
                    catch (Exception exc)
                    {
                        Utility.LogException(exc, String.Format("ThreadMgr::StartWithPara|newHandle|threadName:{0}", strThreadName));
                    }
                    finally
                    {
                        // Deregisters on every exit of the handle, whether it returns or throws.
                        NowDoThreadOp(ThreadOP.Remove, strThreadName);
                    }
                };
                // Zero or a negative value keeps the default stack size.
                if (maxStackSize > 0)
                {
                    retVal = new Thread(newHandle, maxStackSize);
                }
                else
                {
                    retVal = new Thread(newHandle);
                }
                // Background threads do not keep the process alive after foreground threads end.
                retVal.IsBackground = true;
                retVal.Name = threadName;
                // Unknown means the apartment state is left at its default; it can only be set
                // before Start.
                if (apartment != ApartmentState.Unknown)
                {
                    retVal.SetApartmentState(apartment);
                }

                // Registered before Start, so the Remove in the wrapper's finally block cannot run
                // ahead of this Add.
                NowDoThreadOp(ThreadOP.Add, threadName, retVal);

                // With autoStart false the thread is registered but unstarted, and the caller must
                // start the returned thread.
                if (autoStart)
                {
                    retVal.Start(para);
                }
            }
            catch (Exception exc)
            {
                Utility.LogException(exc, "ThreadMgr::StartWithPara");
            }

            return retVal;
        }

        /// <summary>
        /// Creates, names, registers and, by default, starts a background thread that runs handle
        /// inside a wrapper that logs exceptions and removes the entry on exit. Returns null when
        /// handle is null.
        /// </summary>
        public static Thread Start(ThreadStart handle, String threadName = "", bool autoStart = true, ApartmentState apartment = ApartmentState.Unknown, int maxStackSize = -1)
        {
            Thread retVal = null;

            try
            {
                if (handle == null)
                {
                    Utility.LogException("ThreadMgr::Start| handle is null", "ThreadMgr::Start| handle is null");
                    return retVal;
                }

                if (string.IsNullOrEmpty(threadName) || ThreadMgr.m_DictThread.ContainsKey(threadName))
                {
                    string class_name = string.Empty;
                    string func_name = string.Empty;
                    if (handle.Target != null)
                    {
                        class_name = handle.Target.GetType().FullName;
                    }
                    if (handle.Method != null)
                    {
                        func_name = handle.Method.Name;
                    }
                    threadName = String.Format("{0}_{1}_{2}", class_name, func_name, Guid.NewGuid().ToString("N").Substring(0, 8));
                }
                
                string strThreadName = threadName;

                ThreadStart newHandle = delegate ()
                {
                    try
                    {
                        handle.Invoke();
                    }
                    catch (Exception exc)
                    {
                        Utility.LogException(exc, String.Format("ThreadMgr::Start|newHandle|threadName:{0}", strThreadName));
                    }
                    finally
                    {
                        NowDoThreadOp(ThreadOP.Remove, strThreadName);
                    }
                };

                if (maxStackSize > 0)
                {
                    retVal = new Thread(newHandle, maxStackSize);
                }
                else
                {
                    retVal = new Thread(newHandle);
                }
                
                retVal.IsBackground = true;
                retVal.Name = threadName;
                if (apartment != ApartmentState.Unknown)
                {
                    retVal.SetApartmentState(apartment);
                }

                NowDoThreadOp(ThreadOP.Add, threadName, retVal);

                if (autoStart)
                {
                    retVal.Start();
                }
            }
            catch (Exception exc)
            {
                Utility.LogException(exc, "ThreadMgr::Start");
            }

            return retVal;
        }


    }
}
