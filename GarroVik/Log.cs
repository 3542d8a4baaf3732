/*
 * Wraps Serilog behind static methods that mask certain words in each message template before
 * writing. The static constructor configures the logger on first use, writing to the console and
 * to a file named for the current day. That file name is fixed when the logger is built, so each
 * write checks whether today's file exists and rebuilds the logger if it does not. This moves
 * logging to a new file when the day changes or the file is removed. DeleteHistoryLog removes old
 * files from several name families, reading a date from a different position in each.
 */
using SeldeVia;
using System;
using System.IO;
using System.Linq;

namespace GarroVik
{
    public class Log
    {


        /// <summary>
        /// datetimes is compared as an integer with an 8-digit number cut from each file name, so
        /// it must use the same digit layout as the names (yyyyMMdd for the Log files). Each family
        /// has its own try, so a bad name in one family does not stop the others. The folder
        /// listing itself sits outside every try, so its exception reaches the caller.
        /// </summary>
        public static void DeleteHistoryLog(int datetimes)
        {
            var fileList = Directory.GetFiles(Folder.LogsFolder);
            var faDate = datetimes;
            if (fileList.Length > 0)
            {
                try
                {
                    var singleLogFiles = fileList.Where(aa => Path.GetFileName(aa).StartsWithEx("Log"));

                    if (singleLogFiles != null)
                    {
                        //删除多余的single file
                        foreach (var file in singleLogFiles)
                        {
                            var fileName = Path.GetFileName(file);
                            // The prefix Log takes three characters, so the digits start at index
                            // 3; for example, Log12345678.log gives 12345678. The length check
                            // keeps Substring in range.
                            if (fileName.Length > 10 && fileName.Substring(3, 8).ToInt32() < faDate)
                            {
                                file.DeleteFile();
                            }
                        }
                    }
                }
                catch (Exception exd)
                {
                    GarroVik.Log.Warning(exd, "Delete Log");
                }
                try
                {
                    var airplayLogFiles = fileList.Where(aa => Path.GetFileName(aa).StartsWithEx("streaming.log."));
                    if (airplayLogFiles != null)
                    {
                        //删除airplay文件
                        foreach (var file in airplayLogFiles)
                        {
                            // Only the extension is removed before splitting on dots, so in
                            // streaming.log.X.Y the third segment X is compared. A name with
                            // nothing after X loses X as its extension and is skipped.
                            var fileNameArr = Path.GetFileNameWithoutExtension(file).Split('.');
                            if (fileNameArr.Length > 2)
                            {
                                if (fileNameArr[2].Length >= 8)
                                {
                                    if (fileNameArr[2].ToInt32() < faDate)
                                    {
                                        file.DeleteFile();
                                    }
                                }

                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    GarroVik.Log.Warning(ex, "Delete AirPlay Log");

                }
                try
                {
                    // Names in the streaming.log. family are excluded here, since that family is
                    // parsed in the block above.
                    var streamingLogFiles = fileList.Where(aa => Path.GetFileName(aa).StartsWithEx("Stream") && !Path.GetFileName(aa).StartsWithEx("streaming.log."));
                    if (streamingLogFiles != null)
                    {
                        //删除Streaming 文件
                        foreach (var file in streamingLogFiles)
                        {
                            var fileName = Path.GetFileName(file);
                            // The digits follow the six-character prefix Stream, hence index 6.
                            if (fileName.Length > 15 && fileName.Substring(6, 8).ToInt32() < faDate)
                            {
                                file.DeleteFile();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    GarroVik.Log.Warning(ex, "Delete Stream Log");
                }

                try
                {
                    var airplayLogFiles = fileList.Where(aa => Path.GetFileName(aa).StartsWithEx("AirPlay"));
                    if (airplayLogFiles != null)
                    {
                        //删除airplay文件
                        foreach (var file in airplayLogFiles)
                        {
                            var fileName = Path.GetFileName(file);
                            // The digits follow the seven-character prefix AirPlay, hence index 7.
                            if (fileName.Length > 15 && fileName.Substring(7, 8).ToInt32() < faDate)
                            {
                                file.DeleteFile();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    GarroVik.Log.Warning(ex, "Delete AirPlay Log");
                }

                try
                {
                    ////删除casting   casting_20190508_143538_406
                    var castingLogFiles = fileList.Where(aa => Path.GetFileName(aa).StartsWithEx("casting_"));
                    if (castingLogFiles != null)
                    {
                        foreach (var file in castingLogFiles)
                        {
                            // The second underscore-separated part must hold at least 8
                            // characters, and only its first 8 are compared.
                            var fileNameArr = Path.GetFileName(file).Split('_');
                            if (fileNameArr.Length > 2 &&
                                fileNameArr[1].Length >= 8 &&
                                fileNameArr[1].Substring(0, 8).ToInt32() < faDate)
                            {
                                file.DeleteFile();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    GarroVik.Log.Warning(ex, "Delete AirPlay Log");
                }

                try
                {
                    //删除浏览器插件
                    // liver_113_1_2_2_2_2_2_2_2.log.20180717_180142
                    var liverFiles = fileList.Where(aa => Path.GetFileName(aa).StartsWith("liver", StringComparison.CurrentCultureIgnoreCase));
                    if (liverFiles != null)
                    {
                        //删除
                        foreach (var file in liverFiles)
                        {
                            var fileName = Path.GetFileName(file);

                            // There are two naming schemes. Names starting liver.log. carry the
                            // date in the third dot-separated part; all other liver names carry it
                            // in the third underscore-separated part.
                            if (fileName.StartsWith("liver.log.", StringComparison.CurrentCultureIgnoreCase))
                            {
                                var fileNameArr = fileName.Split(".");
                                if (fileNameArr.Length > 2 &&
                                    fileNameArr[2].Length >= 8 &&
                                    fileNameArr[2].Substring(0, 8).ToInt32() < faDate)
                                {
                                    file.DeleteFile();
                                }
                            }
                            else
                            {
                                var fileNameArr = fileName.Split("_");
                                if (fileNameArr.Length > 2 &&
                                    fileNameArr[2].Length >= 8 &&
                                    fileNameArr[2].Substring(0, 8).ToInt32() < faDate)
                                {
                                    file.DeleteFile();
                                }
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    GarroVik.Log.Warning(ex, "Delete liver log");
                }

            }
        }

        /// <summary>
        /// Runs before the first use of any Log member, so no caller writes through an unconfigured
        /// logger.
        /// </summary>
        static Log() {
            InitLog();
        }

        /// <summary>
        /// Recomputed from the current date on each read, so it names a different file once the day
        /// changes.
        /// </summary>
        public static string DefaultLogFile
        {
            get {
                string file = "Log" + DateTime.Now.ToString("yyyyMMdd") + ".log";
                return Path.Combine(Folder.LogsFolder, file);
            }
        }

        /// <summary>
        /// Builds one logger with thread-id enrichment and two sinks. The console sink takes every
        /// level with a time-only template. The DefaultLogFile sink uses full timestamps at Verbose
        /// or Information, depending on AirCommon.IsVerboseLog, and is capped at 1073741824 bytes
        /// (1 GiB). Assigning Serilog.Log.Logger replaces whichever logger was active.
        /// </summary>
        static void InitLog()
        {
            var singleLog = Serilog.FileLoggerConfigurationExtensions.File(
                Serilog.ConsoleLoggerConfigurationExtensions.Console(
                     Serilog.ThreadLoggerConfigurationExtensions.WithThreadId(
                        new Serilog.LoggerConfiguration().MinimumLevel.Verbose().Enrich
                     ).WriteTo
                    , Serilog.Events.LogEventLevel.Verbose
                    , "{Timestamp:HH:mm:ss.fff} [{Level}] ({ThreadId}) {Message}{NewLine}{Exception}"
                    , null
                    ).WriteTo
                , DefaultLogFile
                , AirCommon.IsVerboseLog ? Serilog.Events.LogEventLevel.Verbose : Serilog.Events.LogEventLevel.Information
                , "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] ({ThreadId}) {Message}{NewLine}{Exception}"
                , null
                , 1073741824L);
            Serilog.Log.Logger = singleLog.CreateLogger();
        }

        public static void ReInitLog()
        {
            try
            {
                // The old backup is deleted first, because File.Copy without overwrite fails when
                // the destination exists. The copy, delete and move leave the content under the
                // original name before the logger is rebuilt.
                if (File.Exists(DefaultLogFile))
                {
                    string backup = DefaultLogFile + ".bak";
                    backup.DeleteFile();

                    File.Copy(DefaultLogFile, backup);
                    File.Delete(DefaultLogFile);
                    File.Move(backup, DefaultLogFile);
                }
                InitLog();
            }catch(Exception ex)
            {
                GarroVik.Log.Warning(ex, "Log.ReInitLog");
            }
        }

        /// <summary>
        /// Runs on every write. If today's file is missing, the logger is rebuilt so the write
        /// lands in a current file.
        /// </summary>
        static string ReplaceMessage(string message)
        {
            if (!File.Exists(DefaultLogFile))
            {
                InitLog();
            }
            if (
                message.IndexOf("mail", StringComparison.OrdinalIgnoreCase) >= 0 ||
                message.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0 ||
                message.IndexOf("pwd", StringComparison.OrdinalIgnoreCase) >= 0 ||
                message.IndexOf("account", StringComparison.OrdinalIgnoreCase) >= 0 ||
                message.IndexOf("token", StringComparison.OrdinalIgnoreCase) >= 0 ||
                message.IndexOf("acct", StringComparison.OrdinalIgnoreCase) >= 0 ||
                message.IndexOf("contact", StringComparison.OrdinalIgnoreCase) >= 0 ||
                message.IndexOf("dataflow", StringComparison.OrdinalIgnoreCase) >= 0
                )
            {

                // account_id is replaced before account, so it becomes a? rather than a?_id. For
                // example, email token becomes em? t?.
                message = message.Replace("mail", "m?").Replace("password", "p?").Replace("pwd", "p?").Replace("account_id", "a?")
                    .Replace("account", "a?").Replace("token", "t?").Replace("acct", "a?").Replace("contact", "c?").Replace("dataflow", "d?");
            }

            return message;
        }




        /// <summary>
        /// Each level method masks the template with ReplaceMessage and forwards the values
        /// unchanged to the matching Serilog level.
        /// </summary>
        public static void Verbose(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Verbose(ReplaceMessage(messageTemplate), propertyValues);
        }

        public static void Verbose(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Verbose(exception, ReplaceMessage(messageTemplate), propertyValues);
        }

        /// <summary>
        /// Write logs at Debug level, the same as Debug.
        /// </summary>
        public static void Write(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Debug(ReplaceMessage(messageTemplate), propertyValues);
        }

        public static void Debug(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Debug(ReplaceMessage(messageTemplate), propertyValues);
        }

        public static void Debug(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Debug(exception, ReplaceMessage(messageTemplate), propertyValues);
        }

        public static void Information(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Information(ReplaceMessage(messageTemplate), propertyValues);
        }

        public static void Information(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Information(exception, ReplaceMessage(messageTemplate), propertyValues);
        }

        /// <summary>
        /// Unlike the other methods, this one does not pass the values to Serilog. The first value
        /// is prefixed to the masked message and the rest are dropped; for example,
        /// Warning("failed", "Net") logs Net-&gt;failed.
        /// </summary>
        public static void Warning(string messageTemplate, params object[] propertyValues)
        {
            string message = ReplaceMessage(messageTemplate);
            if (propertyValues != null && propertyValues.Length > 0)
            {
                message = propertyValues[0].ToString() + "->" + message;
            }
            Serilog.Log.Warning(message);
        }

        /// <summary>
        /// The exception overloads attach the exception to the event; only the template is masked.
        /// </summary>
        public static void Warning(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Warning(exception, ReplaceMessage(messageTemplate), propertyValues);
        }

        public static void Error(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Error(ReplaceMessage(messageTemplate), propertyValues);
        }

        public static void Error(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Error(exception, ReplaceMessage(messageTemplate), propertyValues);
        }

        public static void Fatal(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Fatal(ReplaceMessage(messageTemplate), propertyValues);
        }

        public static void Fatal(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Fatal(exception, ReplaceMessage(messageTemplate), propertyValues);
        }
    }
}
