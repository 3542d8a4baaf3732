using System;
using System.IO;
using System.Linq;
using SeldeVia;

namespace GarroVik
{
    public class Log
    {

        /// <summary>
        /// Builds the path of one day's main log file; date is expected as yyyyMMdd, the same form
        /// DefaultLogFile uses, e.g. "20170808" gives GarroVik.20170808.log in the logs folder.
        /// </summary>
        public static string GetLogFile(string date)
        {
            //date eg:"20170808"
            string todayFile = "GarroVik." + date + ".log";
            return Path.Combine(Folder.LogsFolder, todayFile);
        }

        /// <summary>
        ///  删除异常数据
        /// </summary>
        /// <param name="datetimes">删除时间yyyyMMdd</param>
        public static void DeleteException(int datetimes)
        {
            //取时间放在首位
            string[] files = Directory.GetFiles(Folder.ExceptionFolder);
            // Cutoff is an int in yyyyMMdd form, so a plain numeric comparison orders dates
            // correctly: 20170807 < 20170808.
            int et = datetimes;

            if (files.Length > 0)
            {
                try
                {
                    string[] types = new string[] { "errorbox_" };
                    foreach (var item in types)
                    {
                        var lfiles = from aa in files where Path.GetFileName(aa).StartsWithEx(item) select aa;
                        if (lfiles != null)
                        {
                            foreach (var aa in lfiles)
                            {
                                string aaname = Path.GetFileName(aa);
                                // The name must hold the prefix plus eight digits, or Substring
                                // would throw; shorter names are skipped.
                                if (aaname.Length >= item.Length + 8)
                                {
                                    // For "errorbox_20170808.txt" this reads "20170808" right
                                    // after the prefix.
                                    int nums = aaname.Substring(item.Length, 8).ToInt32();
                                    // Only files strictly older than the cutoff go; files of the
                                    // cutoff day itself are kept.
                                    if (nums < et) aa.DeleteFile();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // One failure aborts the rest of this pass but is only logged, so cleanup
                    // never stops the caller.
                    Warning(ex, "DeleteException");
                }
            }
        }

        /// <summary>
        /// 删除历史日志
        /// </summary>
        public static void DeleteHistoryLog(int datetimes)
        {
            //取时间放在首位
            string[] files = Directory.GetFiles(Folder.LogsFolder);
            // Same yyyyMMdd cutoff as DeleteException; each naming scheme below has its own date
            // position and its own try block, so a failure in one scheme does not skip the others.
            int et = datetimes;
            if (files.Length > 0)
            {
                try
                {
                    // Generic pass for names that carry the date right after a prefix; names whose
                    // next eight characters are not the date are left to the scheme-specific
                    // passes below.
                    string[] types = new string[] { "GarroVik.", "GarroVikException.",
                        "GarroVikClient","GarroVikTransform",
                        "error_", "errorbox_", "errordump_"};
                    foreach (var item in types)
                    {
                        var lfiles = from aa in files where Path.GetFileName(aa).StartsWithEx(item) select aa;
                        if (lfiles != null)
                        {
                            foreach (var aa in lfiles)
                            {
                                string aaname = Path.GetFileName(aa);
                                // Guards Substring against names too short to hold prefix plus
                                // date.
                                if (aaname.Length >= item.Length + 8)
                                {
                                    int nums = aaname.Substring(item.Length, 8).ToInt32();
                                    if (nums < et) aa.DeleteFile();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Warning(ex, "DeleteHistoryLog");
                }

                //.\20171013\GarroVik.20171013.log
                try
                {
                    var dfiles = from aa in files where Path.GetFileName(aa).StartsWithEx("GarroVik.") select aa;
                    if (dfiles != null)
                    {
                        foreach (var aa in dfiles)
                        {
                            string[] stypes = Path.GetFileNameWithoutExtension(aa).Split('.');
                            // For "GarroVik.X.20171013" the split gives three parts and the date
                            // sits in the third.
                            if (stypes.Length > 2)
                            {
                                // Only a third part longer than eight characters is parsed here;
                                // an exact eight-digit date was already handled by the generic
                                // pass.
                                if (stypes[2].Length > 8)
                                {
                                    int nums = stypes[2].ToInt32();
                                    if (nums < et) aa.DeleteFile();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Warning(ex, "DeleteHistoryLog");
                }

                //.\20170630\GarroVikClient.20170630.0.log
                try
                {
                    // Event logs share the GarroVikClient prefix but use another date offset, so
                    // they are excluded here and handled in the next block.
                    var qfiles = from aa in files where Path.GetFileName(aa).StartsWithEx("GarroVikClient")
                                 && !Path.GetFileName(aa).StartsWithEx("GarroVikClientEvent") select aa;
                    if (qfiles != null)
                    {
                        foreach (var aa in qfiles)
                        {
                            string aaname = Path.GetFileName(aa);
                            // Length above 15 makes the eight-character read at a fixed offset
                            // always in range.
                            if (aaname.Length > 15)
                            {
                                int nums = aaname.Substring(6, 8).ToInt32();
                                if (nums < et) aa.DeleteFile();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Warning(ex, "DeleteHistoryLog");
                }

                //GarroVikClientEvent.20170912.log
                try
                {
                    var qfiles = from aa in files where Path.GetFileName(aa).StartsWithEx("GarroVikClientEvent") select aa;
                    if (qfiles != null)
                    {
                        foreach (var aa in qfiles)
                        {
                            string aaname = Path.GetFileName(aa);
                            if (aaname.Length > 15)
                            {
                                // Offset differs by one from the client block above because of the
                                // longer prefix.
                                int nums = aaname.Substring(7, 8).ToInt32();
                                if (nums < et) aa.DeleteFile();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Warning(ex, "DeleteHistoryLog");
                }

                //.Garrovik_Report_20170827(0).log
                try
                {
                    var qfiles = from aa in files where Path.GetFileName(aa).StartsWithEx("Garrovik_Report_") select aa;
                    if (qfiles != null)
                    {
                        foreach (var aa in qfiles)
                        {
                            // Splits the full path, not just the file name, so an underscore in a
                            // folder name shifts the parts.
                            string[] aatype = aa.Split('_');
                            if (aatype.Length > 2)
                            {
                                // In "Garrovik_Report_20170827(0).log" the third part starts with
                                // the date and carries a suffix, hence only the first eight
                                // characters are read.
                                if (aatype[2].Length >= 8)
                                {
                                    int nums = aatype[2].Substring(0, 8).ToInt32();
                                    if (nums < et) aa.DeleteFile();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Warning(ex, "DeleteHistoryLog");
                }

                //GarrovikDump20170815_1214_63927D25.dmp
                //GarrovikDump2017-08-27_19-33-31_.dmp
                try
                {
                    var qfiles = from aa in files where Path.GetFileName(aa).StartsWith("GarrovikDump", StringComparison.OrdinalIgnoreCase) select aa;
                    if (qfiles != null)
                    {
                        foreach (var aa in qfiles)
                        {
                            string aaname = Path.GetFileName(aa);
                            // Two dump naming forms exist, compact and dashed, and each is split
                            // on its own separator set before taking the date from the third part.
                            if (aaname.StartsWith("GarrovikDump20", StringComparison.OrdinalIgnoreCase))
                            {
                                var aatype = aaname.Split(Strings.IMPOSSIBLECHARS);
                                if (aatype.Length > 3)
                                {
                                    int nums = aatype[2].Substring(0, 8).ToInt32();
                                    if (nums < et) aa.DeleteFile();
                                }
                            }
                            else
                            {
                                var aatype = aaname.Split(Strings.IMPOSSIBLECHARS2);
                                if (aatype.Length > 2)
                                {
                                    int nums = aatype[2].Substring(0, 8).ToInt32();
                                    if (nums < et) aa.DeleteFile();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Warning(ex, "DeleteHistoryLog");
                }
            }
        }



        /// <summary>
        /// Logging is configured the first time any member of Log is used.
        /// </summary>
        static Log() => UseDefaultLogFile();

        private static void UseDefaultLogFile()
        {
            // Verbose or development mode lowers the threshold to Verbose; otherwise Information
            // and above are kept.
            var level = AirCommon.IsVerboseLog || AirCommon.IsDevelop ? Serilog.Events.LogEventLevel.Verbose : Serilog.Events.LogEventLevel.Information;
            var levelSwitch = new Serilog.Core.LoggingLevelSwitch(level);

            Serilog.Log.Logger = new Serilog.LoggerConfiguration()
                .MinimumLevel.ControlledBy(levelSwitch)
                .WriteTo.Console(Serilog.Events.LogEventLevel.Debug, outputTemplate: "{Timestamp:HH:mm:ss.fff} [{Level}] {Message}{NewLine}{Exception}")
                .WriteTo.File(DefaultLogFile, level, fileSizeLimitBytes: 1024 * 1024 * 1024, shared: true)
                .CreateLogger();
        }

        /// <summary>
        /// Rewrites the current day's file through a .bak copy and then rebuilds the logger so it
        /// points at the current DefaultLogFile.
        /// </summary>
        public static void ReInitLog()
        {
            try
            {
                if (File.Exists(DefaultLogFile))
                {
                    var backupFile = DefaultLogFile + ".bak";
                    // Clears any leftover backup so File.Copy does not fail because the target
                    // exists.
                    backupFile.DeleteFile();
                    File.Copy(DefaultLogFile, backupFile);

                    File.Delete(DefaultLogFile);
                    File.Move(backupFile, DefaultLogFile);
                }

                // Reconfiguring also picks up a new date, since DefaultLogFile is computed from
                // the clock on every read.
                UseDefaultLogFile();
            }
            catch (Exception ex)
            {
                Warning(ex, "Reinit Log Error");
            }
        }

        /// <summary>
        /// Also recreates the logger when today's file is missing, for example after midnight or
        /// after deletion, so each message lands in the current day's file.
        /// </summary>
        private static string RemoveSensitive(string prefixpostion)
        {
            if (!File.Exists(DefaultLogFile))
                UseDefaultLogFile();

            if (prefixpostion.IndexOf(Strings.NETNETWORKADDRESS, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                prefixpostion.IndexOf(Strings.PPCONNECTTOADDRESS, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                prefixpostion.IndexOf(Strings.IPCONFIG, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                prefixpostion.IndexOf(Strings.PPHOSTADDRESSLIST, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                prefixpostion.IndexOf(Strings.RETURNIPADDRESS, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                prefixpostion.IndexOf(Strings.DISPLAYIP, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                prefixpostion.IndexOf(Strings.LOCAL, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                prefixpostion.IndexOf(Strings.IP4, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                // Replacements run only when one of the listed markers occurs (case-insensitive),
                // but Replace itself is case-sensitive, so only exact-case occurrences are masked.
                prefixpostion = prefixpostion.Replace(Strings.NETNETWORKADDRESS, Strings.NETNETWORKADDRESSMASK)
                    .Replace(Strings.PPCONNECTTOADDRESS, Strings.PPCONNECTTOADDRESSMASK)
                    .Replace(Strings.IPCONFIG, Strings.IPCONFIGMASK).Replace(Strings.GATEWAYLIST, Strings.GATEWAYLISTMASK)
                    .Replace(Strings.PPHOSTADDRESSLIST, Strings.PPHOSTADDRESSLISTMASK)
                    .Replace(Strings.RETURNIPADDRESS, Strings.DISPLAYIPMASK).Replace(Strings.DISPLAYIP, Strings.PPHOSTADDRESSLISTMASK)
                    .Replace(Strings.LOCAL, Strings.LOCALMASK).Replace(Strings.IP4, Strings.IP4MASK);
            }

            return prefixpostion;
        }


        public static void Verbose(string messageTemplate, params object[] propertyValues)
        {
            // Placeholders are filled in here before masking, so masking sees the final text.
            messageTemplate = ReplaceTagWithPropertyValues("Verbose", messageTemplate, propertyValues);
            Common.Log(RemoveSensitive(messageTemplate), true);
        }

        public static void Verbose(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Verbose(exception, RemoveSensitive(messageTemplate), propertyValues);
        }

        public static void Write(string messageTemplate, params object[] propertyValues) => Debug(messageTemplate, propertyValues);

        public static void Debug(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Debug(RemoveSensitive(messageTemplate), propertyValues);
        }

        public static void Debug(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Debug(exception, RemoveSensitive(messageTemplate), propertyValues);
        }


        public static void Information(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Information(RemoveSensitive(messageTemplate), propertyValues);
        }

        public static void Information(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Information(exception, RemoveSensitive(messageTemplate), propertyValues);
        }

        public static void Warning(string messageTemplate, params object[] propertyValues)
        {
            messageTemplate = ReplaceTagWithPropertyValues("Warning", messageTemplate, propertyValues);
            var message = RemoveSensitive(messageTemplate);
            // The first argument is put in front of the message as well.
            if (propertyValues != null && propertyValues.Length > 0)
                message = $"{propertyValues[0]} - {message}";
            Serilog.Log.Warning(message);
        }

        public static void Warning(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Warning(exception, RemoveSensitive(messageTemplate), propertyValues);
        }

        public static void Error(string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Error(RemoveSensitive(messageTemplate), propertyValues);
        }

        public static void Error(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Error(exception, RemoveSensitive(messageTemplate), propertyValues);
        }

        public static void Fatal(string messageTemplate, params object[] propertyValues)
        {
            messageTemplate = ReplaceTagWithPropertyValues("Fatal", messageTemplate, propertyValues);
            Common.Log(RemoveSensitive(messageTemplate), true);
        }

        public static void Fatal(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Serilog.Log.Fatal(exception, RemoveSensitive(messageTemplate), propertyValues);
        }
        private static string ReplaceTagWithPropertyValues(string v, string b, params object[] propertyValues)
        {
            string message = b;
            int count = 0;
            foreach (var p in propertyValues)
            {
                // Only positional {0}, {1}... placeholders are filled; named ones stay as written,
                // and a null argument leaves its placeholder unchanged.
                message = message.Replace("{" + count + "}", p != null ? p.ToString() : null);
                count++;
            }

            // Result is prefixed with the level name, e.g. "Warning - text".
            return $"{v} - {message}";
        }

        /// <summary>
        /// Evaluated on each access, so the file name follows the current date.
        /// </summary>
        public static string DefaultLogFile => Path.Combine(Folder.LogsFolder, "GarroVik." + DateTime.Now.ToString("yyyyMMdd") + ".log");
    }
}
