/*
 * Writes application log lines to dated files and passes them to listeners on a background thread.
 * Log finds a class name from the call stack when none is given. When a test-mode or ShowLog flag
 * file exists, it appends plain text to a .log file; otherwise it encrypts the text, wraps it in a
 * JSON record and appends it to a .dat file. Entries meant for display are queued under a lock and
 * drained by a worker thread, started on demand, that stops after about ten idle seconds.
 * DecodeFile and LoadFile reverse the .dat format for reading, and other helpers handle old-file
 * cleanup, per-key timing tallies and Unix timestamps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using quameVik.CoreFoundation;
using AppKit;
using System.Security.Cryptography;

namespace quameVik.Android
{
    public class MyLog
    {
        /// <summary>
        /// Raised on the worker thread for queued entries that have no Sender; entries with a
        /// Sender go to SenderLogCallback instead.
        /// </summary>
        public static EventHandler<LogEventArgs> LogCallback;

        /// <summary>
        /// Together with ShowLog, this selects plain .log output over encrypted .dat output in Log
        /// and LoadFile; it starts from the flag files checked in the static constructor.
        /// </summary>
        public static bool IsTestMode { get; set; } = false;
        public static bool ShowLog { get; set; } = false;
        /// <summary>
        /// Written into the UserID field of every encrypted JSON record.
        /// </summary>
        public static string UserID { get; set; } = "user@mail.example";
        /// <summary>
        /// Serializes the "enqueue, then start the worker if it is dead" step in LogToMain, so two
        /// callers cannot start two workers.
        /// </summary>
        static object objLock = new object();
        static Thread threadLog = null;
        /// <summary>
        /// Guards queueLogInfo, which callers fill and the worker thread drains.
        /// </summary>
        static object objLockQueue = new object();
        static Queue<LogEventArgs> queueLogInfo = new Queue<LogEventArgs>();
        /// <summary>
        /// Set on the first ClearOldLog(int) call, so the cleanup and the UTC decision run only
        /// once per process.
        /// </summary>
        static bool blnClearLog = false;
        /// <summary>
        /// Starts true; ClearOldLog(int) may switch it to local time. Log and WriteLine read it to
        /// stamp each line.
        /// </summary>
        static bool blnUtcTime = true;

        public static bool UseUtcTime
        {
            get { return blnUtcTime; }
        }

        static MyLog()
        {
            // Either flag file turns on test mode; the flags are read once, when the class is
            // first used.
            IsTestMode = File.Exists(Path.Combine(Folder.AppFolder, "TestMode1.flag")) ||
                File.Exists(Path.Combine(Folder.AppFolder, "TestMode2.flag"));
            ShowLog = File.Exists(Path.Combine(Folder.AppFolder, "ShowLog.flag"));
            // Routes server-side log text into the "ServerLog" file through OnServerLogCallback.
            ServerTool.LogCallbck += new ServerTool.ServerLogCallback(OnServerLogCallback);
        }

        public static void ClearOldLog(int keepDay = 7)
        {
            // Every call after the first returns here, including the one the worker makes on each
            // restart.
            if (blnClearLog)
            {
                return;
            }
            blnClearLog = true;

            ClearOldLog(Folder.LogFolder, 7);
            ClearOldLog(Folder.ExceptionFolder, 7);

            // Lines use local time when the current UTC offset rounds to 8 hours and UTC for any
            // other offset.
            blnUtcTime = (Convert.ToInt32(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours) != 8);
        }
        public static void ClearOldLog(string dirLog, int keepDay = 7)
        {
            try
            {
                if (!Directory.Exists(dirLog))
                {
                    return;
                }
                // A zero or negative retention becomes 3 days.
                if (keepDay <= 0)
                {
                    keepDay = 3;
                }
                
                // Both plain .log and encrypted .dat files are swept, including files in
                // subfolders.
                foreach (string strFile in Directory.GetFiles(dirLog, "*.log", SearchOption.AllDirectories)
                    .Concat(Directory.GetFiles(dirLog, "*.dat", SearchOption.AllDirectories)))
                {
                    FileInfo file = new FileInfo(strFile);
                    // A file is kept only if both its write time and its creation time fall within
                    // keepDay. With keepDay 7, a file created 10 days ago but written yesterday
                    // fails the creation check and is deleted.
                    if (file.LastWriteTime.AddDays(keepDay) >= DateTime.Now &&
                        file.CreationTime.AddDays(keepDay) >= DateTime.Now)
                    {
                        continue;
                    }
                    try
                    {
                        // A file that cannot be deleted, for example one still open, is skipped so
                        // the rest of the sweep goes on.
                        File.Delete(strFile);
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Does one of three things under objLockQueue: blnClear empties the queue and returns
        /// null, a non-null entry is enqueued and null is returned, and a null entry dequeues the
        /// oldest item or returns null when the queue is empty.
        /// </summary>
        static LogEventArgs QueueLogInfo(LogEventArgs entry, bool blnClear = false)
        {
            LogEventArgs objReturn = null;
            lock (objLockQueue)
            {
                if (blnClear)
                {
                    queueLogInfo.Clear();
                    return null;
                }
                if (entry == null)
                {
                    if (queueLogInfo.Count > 0)
                    {
                        objReturn = queueLogInfo.Dequeue();
                    }
                }
                else
                {
                    queueLogInfo.Enqueue(entry);
                }
                
            }
            return objReturn;
        }
        static void LogToMain(LogEventArgs entry)
        {
            // The entry is queued before the liveness check, so a worker that is still running
            // picks it up without a restart.
            lock (objLock)
            {
                QueueLogInfo(entry);
                if (ThreadMgr.CheckThreadIsAlive(threadLog))
                {
                    return;
                }
                threadLog = ThreadMgr.StartWithPara(new ParameterizedThreadStart(LogMainFunc), null,"",true);
            }
        }
        /// <summary>
        /// Gets the queued entries that carry a Sender.
        /// </summary>
        internal static EventHandler<LogEventArgs> SenderLogCallback;
        /// <summary>
        /// Worker loop that passes queued entries to the callbacks in FIFO order. It counts
        /// consecutive empty polls and exits after 1001 of them, with about 10 ms sleep between
        /// polls, so an idle worker ends after roughly 10 seconds.
        /// </summary>
        static void LogMainFunc(object obj)
        {
            // An exception from a handler ends the loop without a message; the next LogToMain call
            // starts a new worker because the old thread is no longer alive.
            try
            {
                ClearOldLog(7);

                int noLogCount = 0;
                LogEventArgs objLog = null;
                while (true)
                {
                    objLog = QueueLogInfo(null);
                    if (objLog == null)
                    {
                        noLogCount++;
                        if (noLogCount > 1000)
                        {
                            break;
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                        continue;
                    }
                    // Any dequeued entry resets the idle count, so the 10-second timeout measures
                    // only continuous idleness.
                    noLogCount = 0;
                    if (objLog.Sender != null)
                    {
                        SenderLogCallback?.Invoke(objLog.Sender, objLog);
                    }
                    else
                    {
                        LogCallback?.Invoke(objLog.Sender, objLog);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Drops all pending display entries before stopping the worker, so nothing queued is
        /// passed on after this call.
        /// </summary>
        public static void Exit()
        {
            QueueLogInfo(null, true);
            ThreadMgr.Abort(threadLog);
            threadLog = null;
            Common.LogExit();
        }
        /// <summary>
        /// Used by WriteLine as a file-name prefix followed by a dash.
        /// </summary>
        public static string LogPrefix { get; set; } = string.Empty;
        public static void OnServerLogCallback(string log)
        {
            LogFile(log, "ServerLog");
        }
        /// <summary>
        /// strPreview picks the file base name, for example "ServerLog" gives
        /// ServerLog_yyyyMMdd.log or .dat.
        /// </summary>
        public static void LogFile(string msg, string strPreview, bool showInRichTextBox  = true)
        {
            Log(msg, string.Empty, showInRichTextBox, NSColor.Black, strPreview);
        }
        /// <summary>
        /// Adds the full call stack to the message and lets Log work out the class name.
        /// </summary>
        public static void LogStack(string msg)
        {
            Log(msg, string.Empty, true, NSColor.Black, string.Empty, false,  null, true);
        }
        public static void Log(string msg, string className = "", bool showInRichTextBox = true)
        {
            Log(msg, className, showInRichTextBox, NSColor.Black);
        }

        public static string FileNameAll = "All";
        /// <summary>
        /// Default base file name when Log gets an empty strPreview.
        /// </summary>
        public static string FileNameRtc = "Rtc";
        // 所有由MyLog保存过的文件名
        public static List<string> ListFileName = new List<string>();

        /// <summary>
        /// Main entry point for file logging. It builds the text, picks the plain or encrypted
        /// format, passes the result to Common.Log, and queues a display entry if asked. Any
        /// exception is written to the console and not thrown.
        /// </summary>
        public static void Log(string msg, string className, bool showInRichTextBox, NSColor msgColor, 
            string strPreview = "", bool blnResult = false, object sender = null, bool printStack = false)
        {
            try
            {
                StackTrace stackTrace = null;
                // get call stack
                if (printStack)
                {
                    // With printStack, the message is followed by one "Namespace.Type:Method" line
                    // per frame, starting with Log itself.
                    stackTrace = new StackTrace();
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(msg);
                    // get calling method name
                    for (int i = 0; i < stackTrace.FrameCount; i++)
                    {
                        StackFrame stackFrame = stackTrace.GetFrame(i);
                        if (stackFrame == null)
                        {
                            continue;
                        }
                        var method = stackFrame.GetMethod();
                        sb.AppendLine(method.DeclaringType.FullName + ":" + method.Name);
                    }
                    msg = sb.ToString();
                }

                if (string.IsNullOrEmpty(className))
                {
                    if (stackTrace == null)
                    {
                        stackTrace = new StackTrace();
                    }
                    // Starts at frame 2 to pass over Log and its immediate caller inside MyLog. A
                    // shorter stack is clamped to its last frame, and any further MyLog frames are
                    // skipped by the type check below.
                    int index = 2;
                    if (index >= stackTrace.FrameCount)
                    {
                        index = stackTrace.FrameCount-1;
                    }
                    for (int i=index; i<stackTrace.FrameCount; i++)
                    {
                        StackFrame stackFrame = stackTrace.GetFrame(i);
                        if (stackFrame == null)
                        {
                            break;
                        }
                        var method = stackFrame.GetMethod();
                        if (method.DeclaringType.FullName == typeof(MyLog).FullName)
                        {
                            continue;
                        }
                        // private 方法，调用类的名称
                        if (method.IsPrivate)
                        {
                            className = method.DeclaringType.Name;
                            break;
                        }
                        // A public or internal caller gives "Type:Method", for example
                        // "MainWindow:Refresh"; a private caller gives only the type name.
                        className = method.DeclaringType.Name + ":" + method.Name;
                        break;
                    }
                }
                if (string.IsNullOrEmpty(strPreview))
                {
                    strPreview = MyLog.FileNameRtc;
                }
                // Records each base file name once, so ListFileName lists every file Log has
                // written to.
                if (!ListFileName.Contains(strPreview))
                {
                    ListFileName.Add(strPreview);
                }

                // The logged body is "className:msg", for example "Sync:started".
                string strLogFile = string.Format("{0}:{1}", className, msg);
                string strLogPrint = string.Empty;
                // The same dt chooses both the date in the file name and the time in the line, so
                // the file rolls over at UTC midnight when blnUtcTime is true.
                DateTime dt = blnUtcTime ? DateTime.UtcNow: DateTime.Now;

                if (IsTestMode || ShowLog)
                {
                    // Produces a name such as Rtc_yyyyMMdd.log; the line reads "HH:mm:ss.fff>
                    // Class:msg".
                    string strFilePath = string.Format("{0}_{1}.log", strPreview,dt.ToString("yyyyMMdd"));
                    strLogPrint = string.Format("{0:HH:mm:ss}> {1}", dt.ToString("HH:mm:ss.fff"), strLogFile);
                    Common.Log(strLogPrint, strFilePath);
                }
                else
                {
                    string strFilePath = string.Format("{0}_{1}.dat", strPreview, dt.ToString("yyyyMMdd"));
                    // Only the "Class:msg" body is encrypted; the time prefix added below stays
                    // readable, which lets DecodeFile split each line at the JSON start.
                    strLogFile = EncryptString(strLogFile);
                    // Msg must be the first key in the serialized object, because DecodeFile finds
                    // the record by searching for the text {"Msg":.
                    strLogFile = JsonParser.SaveString(new JsonObject()
                    {
                        { "Msg", strLogFile},
                        { "Type", 0},
                        { "Channel", 2},
                        { "Data", "" },
                        { "UserID", UserID },
                        { "Version", Common.GetSoftVersion() },
                        { "Timestamp", GetNowTimestampSeconds()}
                    });

                    strLogPrint = string.Format("{0:HH:mm:ss}> {1}", dt.ToString("HH:mm:ss.fff"), strLogFile);
                    Common.Log(strLogPrint, strFilePath);
                }

                // The display entry holds the exact text written to the file, so in .dat mode
                // listeners get the encrypted JSON form.
                if (showInRichTextBox)
                {
                    LogToMain(new LogEventArgs()
                    {
                        FileName = strPreview,
                        Msg = strLogPrint,
                        MsgColor = msgColor,
                        Result = blnResult,
                        Sender = sender
                    });
                }
               
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        /// <summary>
        /// Writes straight to disk on the calling thread, without the queue or encryption, always
        /// as a plain .log file.
        /// </summary>
        public static void WriteLine(string msg, string fileName = "Dll")
        {
            try
            {
                string folder = Folder.LogFolder;
                string prefix = LogPrefix;
                if (!string.IsNullOrEmpty(prefix))
                {
                    prefix += "-";
                }
                // With LogPrefix "A", the file is A-Dll_yyyyMMdd.log. The date comes from local
                // time, while the line time below follows UseUtcTime.
                string strFilePath = Path.Combine(folder, string.Format("{0}{1}_{2}.log", prefix, fileName, DateTime.Now.ToString("yyyyMMdd")));
                Folder.CheckFolder(folder);

                DateTime dt = blnUtcTime ? DateTime.UtcNow : DateTime.Now;
                var _msg = string.Format("{0:HH:mm:ss}> {1}", dt.ToString("HH:mm:ss.fff"), msg);
                using (StreamWriter sw = new StreamWriter(strFilePath, true, Encoding.UTF8))
                {
                    sw.WriteLine(_msg);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes with GetLogKey as both key and IV in CBC mode with PKCS7
        /// padding, then hex-encodes the result. DecodeFile reverses these steps.
        /// </summary>
        public static string EncryptString(string str)
        {
            return Common.ToHexString(Common.EncryptDES(System.Text.Encoding.UTF8.GetBytes(str), GetLogKey(), GetLogKey(), CipherMode.CBC, PaddingMode.PKCS7));
        }
        static byte[] GetLogKey() => System.Text.Encoding.Default.GetBytes("LOGKEY00");
        static byte[] GetDataKey() => System.Text.Encoding.UTF8.GetBytes("DATKEY00");

        public static void LogException(string strLog, string funcTitle = "")
        {
            Common.LogException(strLog, funcTitle);
            Log(strLog, funcTitle, true, NSColor.Red);
        }
        public static void LogException(Exception ex)
        {
            LogException(ex, "");
        }
        
        public static void LogException(Exception ex, string funcTitle)
        {
            Common.LogException(ex, funcTitle);
            Log(ex.ToString(), funcTitle, true, NSColor.Red);
        }
        /// <summary>
        /// Turns a .log or .dat file into readable text. Each line's time prefix is copied as it
        /// is, and the JSON record after it is replaced by the decrypted message. A Data field, if
        /// present and non-empty, is decrypted first and written as {"Version":"..."}. Other
        /// extensions and files whose name contains "watcher" are ignored.
        /// </summary>
        public static void DecodeFile(string strFile, string strFileDecode = "")
        {
            string extension = Path.GetExtension(strFile);
            if (extension != ".log" && extension != ".dat")
            {
                return;
            }
            //remove watcher log
            if (Path.GetFileNameWithoutExtension(strFile).Contains("watcher"))
            {
                return;
            }
            // Marks where the time prefix ends and the JSON record begins in a line written by
            // Log.
            string _TimeSplit = "{\"Msg\":";
            using (StreamReader sr = new StreamReader(strFile, Encoding.UTF8))
            {
                if (string.IsNullOrEmpty(strFileDecode))
                {
                    // With no target given, Rtc_yyyyMMdd.dat decodes to Rtc_yyyyMMdd_.dat in the
                    // same folder.
                    string strFileName = string.Format("{0}_{1}", Path.GetFileNameWithoutExtension(strFile), Path.GetExtension(strFile));
                    strFileDecode = Path.Combine(Path.GetDirectoryName(strFile), strFileName);
                }
                using (StreamWriter sw = new StreamWriter(strFileDecode, false, Encoding.UTF8))
                {
                    while (!sr.EndOfStream)
                    {
                        string strLine = sr.ReadLine();
                        int pos = strLine.IndexOf(_TimeSplit);
                        if (pos >= 0)
                        {
                            sw.Write(strLine.Substring(0, pos));

                            string strJson = strLine.Substring(pos);
                            JsonObject jsonMsg = JsonParser.ParseString(strJson);
                            // A line that is not a valid record is copied as it is after its
                            // prefix.
                            if (jsonMsg == null || !jsonMsg.ContainsKey("Msg"))
                            {
                                sw.WriteLine(strJson);
                                continue;
                            }
                            // Log always writes Data as empty, so this branch only runs for
                            // records that have a non-empty Data field.
                            if (jsonMsg.ContainsKey("Data") && !string.IsNullOrEmpty(jsonMsg["Data"].ToString()))
                            {
                                byte[] bytesVersion = Common.DecryptDES(Common.FromHexString(jsonMsg["Data"].ToString()), GetDataKey(), GetDataKey(), CipherMode.CBC, PaddingMode.PKCS7);
                                string strVersion = System.Text.Encoding.UTF8.GetString(bytesVersion);
                                if (!string.IsNullOrEmpty(strVersion))
                                {
                                    sw.Write(string.Format("{{\"Version\":\"{0}\"}}", strVersion));
                                }
                            }
                            
                            // Uses the same key-as-IV DES settings as EncryptString.
                            byte[] bytesMsg = Common.DecryptDES(Common.FromHexString(jsonMsg["Msg"].ToString()), GetLogKey(), GetLogKey(), CipherMode.CBC, PaddingMode.PKCS7);
                            string strMsg = System.Text.Encoding.UTF8.GetString(bytesMsg);
                            sw.WriteLine(strMsg);
                        }
                        else
                        {
                            sw.WriteLine(strLine);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the tail of today's log for the given base name, using the local date, as
        /// CRLF-joined text. A .dat file is decoded into a temporary file first, and that file is
        /// deleted afterwards. Failures are logged and give an empty string.
        /// </summary>
        public static string LoadFile(string strPreview)
        {
            string strLog = string.Empty;
            
            try
            {
                string strFile = string.Empty;
                string strFileDecode = string.Empty;
                bool blnDecode = false;
                if (IsTestMode || ShowLog)
                {
                    strFile = Path.Combine(Folder.LogFolder, string.Format("{0}_{1}.log", strPreview, DateTime.Now.ToString("yyyyMMdd")));
                }
                else
                {
                    strFile = Path.Combine(Folder.LogFolder, string.Format("{0}_{1}.dat", strPreview, DateTime.Now.ToString("yyyyMMdd")));
                    blnDecode = true;
                }
                if (File.Exists(strFile))
                {
                    string[] arrLine = null;
                    if (blnDecode)
                    {
                        strFileDecode = Folder.GetTempFilePath();
                        DecodeFile(strFile, strFileDecode);
                        if (File.Exists(strFileDecode))
                        {
                            arrLine = File.ReadAllLines(strFileDecode, Encoding.UTF8);
                        }
                    }
                    else
                    {
                        arrLine = File.ReadAllLines(strFile, Encoding.UTF8);
                    }
                    if (arrLine != null)
                    {
                        int from = 0;
                        int count = arrLine.Length;
                        // Returns at most MaxLine / 2 lines. With MaxLine 1000 and a 1,200-line
                        // file, from = 700 and count = 500, which gives the last 500 lines.
                        int half = MaxLine / 2;
                        if (arrLine.Length > half)
                        {
                            count = half;
                            from = arrLine.Length - count;
                        }
                        strLog = string.Join("\r\n", arrLine, from, count);
                    }
                    if (blnDecode)
                    {
                        if (File.Exists(strFileDecode))
                        {
                            File.Delete(strFileDecode);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogException(e, "LoadFile");
            }
            return strLog;
        }

        /// <summary>
        /// Shown-line limit for LoadFile, which returns half of it.
        /// </summary>
        public static int MaxLine = 1000;
        /// <summary>
        /// Maps a key to an ordered list of (label, duration) pairs. The Dictionary is not locked.
        /// </summary>
        static Dictionary<string, List<KeyValuePair<string, double>>> dicLogTimeTake = new Dictionary<string, List<KeyValuePair<string, double>>>();
        public static void LogClearByKey(string strKey)
        {
            if (!dicLogTimeTake.ContainsKey(strKey))
            {
                return;
            }
            // Empties the list but keeps the key, so later adds append to the same list.
            dicLogTimeTake[strKey].Clear();
        }
        public static void LogCopyByKey(string oldKey, string newKey)
        {
            // Does nothing if the source key is empty or unknown, or if the two keys match
            // ignoring case. The dictionary itself compares keys case-sensitively.
            if (string.IsNullOrEmpty(oldKey) ||
                !dicLogTimeTake.ContainsKey(oldKey) ||
                string.Compare(oldKey, newKey, true) == 0)
            {
                return;
            }

            if (!dicLogTimeTake.ContainsKey(newKey))
            {
                dicLogTimeTake[newKey] = new List<KeyValuePair<string, double>>();
            }

            // The target gets a copy of the source entries in place of its old contents; the
            // source list is not changed.
            dicLogTimeTake[newKey].Clear();

            dicLogTimeTake[newKey].AddRange(dicLogTimeTake[oldKey]);
        }
        /// <summary>
        /// An empty key is ignored; an unknown key gets a new list on its first use.
        /// </summary>
        public static void LogAddByKey(string strKey, string strLog, double timeTake)
        {
            if (string.IsNullOrEmpty(strKey))
            {
                return;
            }
            if (!dicLogTimeTake.ContainsKey(strKey))
            {
                dicLogTimeTake[strKey] = new List<KeyValuePair<string, double>>();
            }
            dicLogTimeTake[strKey].Add(new KeyValuePair<string, double>(strLog, timeTake));
        }
        /// <summary>
        /// Formats every pair to two decimals and adds a total. For ("Load", 1.234) and ("Parse",
        /// 0.5) it returns "Load: 1.23", "Parse: 0.50", "Total: 1.73". An unknown key gives an
        /// empty string.
        /// </summary>
        public static string LogGetByKey(string strKey)
        {
            string strReturn = string.Empty;
            if (dicLogTimeTake.ContainsKey(strKey))
            {
                List<KeyValuePair<string, double>> listTimeTake = dicLogTimeTake[strKey];
                StringBuilder sb = new StringBuilder();
                double total = 0;
                foreach (var pair in listTimeTake)
                {
                    sb.AppendLine(string.Format("{0}: {1}", pair.Key, pair.Value.ToString("0.00")));
                    total += pair.Value;
                }
                sb.AppendLine(string.Format("Total: {0}", total.ToString("0.00")));
                strReturn = sb.ToString();
            }
            return strReturn;
        }
        public static long GetNowTimestamp()
        {
            return MyLog.DateTimeToTimestamp(DateTime.Now);
        }
        public static long GetNowTimestampSeconds()
        {
            return MyLog.DateTimeToTimestampSeconds(DateTime.Now);
        }
        /// <summary>
        /// Treats the value as milliseconds since the Unix epoch. The epoch DateTime has
        /// Unspecified kind, so ToLocalTime reads it as UTC and shifts it to local time.
        /// </summary>
        public static DateTime TimestampToDateTime(long lonTimestamp)
        {
            DateTime dateTime = new DateTime(1970, 1, 1);
            DateTime dt = dateTime.AddMilliseconds(lonTimestamp);
            dt = dt.ToLocalTime();
            return dt;
        }
        /// <summary>
        /// Same as TimestampToDateTime, but the value counts seconds.
        /// </summary>
        public static DateTime TimestampToDateTimeSeconds(long lonTimestamp)
        {
            DateTime dateTime = new DateTime(1970, 1, 1);
            DateTime dt = dateTime.AddSeconds(lonTimestamp);
            dt = dt.ToLocalTime();
            return dt;
        }
        /// <summary>
        /// Returns the UTC moment with Unspecified kind and no local shift.
        /// </summary>
        public static DateTime TimestampToDateTimeSecondsUTC(long lonTimestamp)
        {
            DateTime utc = new DateTime(1970, 1, 1);
            return utc.AddSeconds(lonTimestamp);
        }
        /// <summary>
        /// ToUniversalTime converts Local and Unspecified inputs to UTC first. Convert.ToInt64
        /// rounds the double, so 1500.6 ms becomes 1501.
        /// </summary>
        public static long DateTimeToTimestamp(DateTime dtDate)
        {
            return Convert.ToInt64((dtDate.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds);
        }
        /// <summary>
        /// Same as DateTimeToTimestamp, but in whole seconds, with the same rounding.
        /// </summary>
        public static long DateTimeToTimestampSeconds(DateTime dtDate)
        {
            return Convert.ToInt64((dtDate.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
        }
    }
}
