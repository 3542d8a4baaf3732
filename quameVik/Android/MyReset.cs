/*
 * Keeps a locked table of named wait handles keyed "groupKey|itemKey", through which WaitOne, Set
 * and Clear coordinate across threads. All three go through GetOrSet, which works under
 * mLockerReset. For a missing key it creates, stores and returns a handle. For an existing key it
 * removes the entry, and Clear removes every entry of a group. Removed handles pass through
 * Dispose, which signals them if IsWaiting is true and then closes them. Errors are logged rather
 * than thrown, and in test mode each call logs its key and table state.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using quameVik.Device.Android;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    public partial class ManualEventWaitHandle : EventWaitHandle
    {
        /// <summary>
        /// Read by Dispose: when true, the handle is signaled before it is closed, which releases
        /// threads blocked on it.
        /// </summary>
        public bool IsWaiting { get; set; }
    }

    public class MyReset
    {
        /// <summary>
        /// mLockerReset guards every read and write of mDictReset inside GetOrSet.
        /// </summary>
        static protected object mLockerReset;
        static protected Dictionary<string, ManualEventWaitHandle> mDictReset;

        static MyReset()
        {
            mLockerReset = new object();
            mDictReset = new Dictionary<string, ManualEventWaitHandle>();
        }

        static public ManualEventWaitHandle GetOrSet(ResetType type, string groupKey, string itemKey = "", double timeoutAsSecond = 0.0)
        {
            ManualEventWaitHandle evtReset = null;
            // For example, groupKey "dev1" with the default itemKey gives "dev1|", and itemKey "a"
            // gives "dev1|a".
            string reset_key = string.Format("{0}|{1}", groupKey, itemKey);
            try
            {
                lock (mLockerReset)
                {
                    try
                    {                        
                        // timeoutAsSecond appears only in these log lines. The wait itself happens
                        // in WaitOne.
                        if (MyLog.IsTestMode)
                            MyLog.LogFile(string.Format("GetOrSet type:{0} | timeout:{1} | key:{2} | contain:{3}", 
                                                        type.ToString(),
                                                        timeoutAsSecond,
                                                        reset_key,
                                                        mDictReset.ContainsKey(reset_key)), uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(65080));
                        // Clear matches on the "groupKey|" prefix, so it removes every item of the
                        // group whatever itemKey is passed. A null or empty groupKey does nothing.
                        // The trailing "|" stops "dev1" from also matching "dev10|x".
                        if (type == ResetType.Clear)
                        {
                            if (string.IsNullOrEmpty(groupKey) == false)
                            {
                                // Keys are collected first and removed after the loop, because
                                // removing from a Dictionary while enumerating it throws.
                                List<string> L_del_keys = new List<string>();
                                foreach (var pair in mDictReset)
                                {
                                    if (pair.Key.StartsWith(groupKey + "|") == true)
                                    {
                                        L_del_keys.Add(pair.Key);
                                        Dispose(pair.Value);
                                    }

                                }
                                foreach (var key in L_del_keys)
                                {
                                    mDictReset.Remove(key);
                                }
                            }
                        }
                        else if (type == ResetType.Get)
                        {
                            // A new entry starts signaled, so a WaitOne on it returns true at
                            // once. If the key already exists, the entry is removed and evtReset
                            // stays null, so WaitOne returns true without waiting.
                            if (mDictReset.ContainsKey(reset_key) == false)
                            {
                                evtReset = new ManualEventWaitHandle(true);
                                mDictReset[reset_key] = evtReset;
                            }
                            else
                            {
                                var preItem = mDictReset[reset_key];
                                mDictReset.Remove(reset_key);
                                Dispose(evtReset);
                            }
                        }
                        else if (type == ResetType.Set)
                        {
                            // A new entry starts unsignaled. An existing entry is removed,
                            // signaled if IsWaiting, closed, and still returned.
                            if (mDictReset.ContainsKey(reset_key) == false)
                            {
                                evtReset = new ManualEventWaitHandle(false);
                                mDictReset[reset_key] = evtReset;
                            }
                            else
                            {
                                evtReset = mDictReset[reset_key];
                                mDictReset.Remove(reset_key);
                                Dispose(evtReset);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MyLog.LogFile(string.Format("GetOrSet type:{0} | timeout:{1} | key:{2} | contain:{3} | exp:{4}",
                                                     type.ToString(),
                                                     timeoutAsSecond,
                                                     reset_key,
                                                     mDictReset.ContainsKey(reset_key),
                                                     ex.ToString()), uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(65080));
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything that escapes the inner try. The method still returns whatever
                // evtReset holds at that point.
                MyLog.LogFile(string.Format("GetOrSet type:{0} | timeout:{1} | key:{2} | contain:{3} | exp:{4}",
                                             type.ToString(),
                                             timeoutAsSecond,
                                             reset_key,
                                             mDictReset.ContainsKey(reset_key),
                                             ex.ToString()), uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(65080));
            }
            finally
            {                        
                if (MyLog.IsTestMode)
                    MyLog.LogFile(string.Format("GetOrSet type:{0} | timeout:{1} | key:{2} | contain:{3}",
                                                type.ToString(),
                                                timeoutAsSecond,
                                                reset_key,
                                                mDictReset.ContainsKey(reset_key)), uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(65080));
            }
            return evtReset;
        }

        static protected void Dispose(ManualEventWaitHandle item)
        {
            try
            {
                // The finally block still runs on null, so "Dispose End" is logged in test mode.
                if (item == null)
                    return;

                if (item.IsWaiting)
                {
                    if (MyLog.IsTestMode)
                        MyLog.LogFile(string.Format("Item.Set"), uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(65080));
                    item.Set();
                }

                if (MyLog.IsTestMode)
                    MyLog.LogFile(string.Format("Item.Close"), uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(65080));

                item.Close();
            }
            catch (Exception ex)
            {
                // Failures while signaling or closing are logged and swallowed. Because of this,
                // Clear's loop goes on and its keys are still removed afterwards.
                Common.LogException(ex, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(65672));
            }
            finally
            {
                if (MyLog.IsTestMode)
                    MyLog.LogFile(string.Format("Dispose End"), uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(65080));
            }
        }

        static public bool WaitOne(string groupKey, string itemKey = "", double timeoutAsSecond = 0.0)
        {
            ManualEventWaitHandle evtReset = GetOrSet(ResetType.Get, groupKey, itemKey, timeoutAsSecond);
            // Null means GetOrSet found and removed an existing entry, or failed. Either way it is
            // treated as success.
            if (evtReset == null)
                return true;
            // Seconds become whole milliseconds by truncation: 2.5 gives 2500 ms. The default 0.0
            // gives 0 ms, which checks the current state without blocking.
            return evtReset.WaitOne((int)(timeoutAsSecond * 1000)); ;
        }

        static public void Set(string groupKey, string itemKey = "")
        {
            // The returned handle is discarded; the call matters only for creating or removing the
            // entry.
            GetOrSet(ResetType.Set, groupKey, itemKey);
        }

        static public void Clear(string groupKey, string itemKey = "")
        {
            GetOrSet(ResetType.Clear, groupKey, itemKey);
        }
    }
}
