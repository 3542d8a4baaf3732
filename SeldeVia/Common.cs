using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using AppKit;
using Foundation;
using GarroVik;

namespace SeldeVia
{
    /// <summary>
    /// Shared helpers: the program's name, version and keys, facts about this computer, logging,
    /// DES, hex and hash helpers, file serialization and running other programs.
    /// </summary>
    public static class Common
    {
        #region Keys and salts
        // The keys, salts and check string of the shipped program are not in the source. These
        // stand in for them, each with the length its cipher needs (DES: 8 bytes, used as key and
        // IV; AES IV: 16 bytes). Text encrypted or signed with the shipped values cannot be read
        // with these, and the cloud service checks its own.
        public const string DB_DES_KEY = "GvDbKey1";
        public const string RgbKeyString = "GvRgbKey";
        public const string Live_DES_KEY = "GvLiveK1";
        public const string GET_USER_INFO_KEY = "GvUserK1";
        public const string AES_KEY = "GvAesIv16Bytes01";
        public const string TOKEN_SALT = "GvTokenSalt";
        public const string Salt = "GvPushSalt";
        public const string CHECK_VALID_STRING = "GvCheckValid";

        public static byte[] Get_Persion_Key => Encoding.UTF8.GetBytes("GvPersK1");
        #endregion

        #region The program
        /// <summary>
        /// A value of the bundle's Info.plist, or null.
        /// </summary>
        private static string infoValue(string key)
        {
            try
            {
                var value = NSBundle.MainBundle.InfoDictionary[key]?.ToString();
                return string.IsNullOrEmpty(value) ? null : value;
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Common.infoValue");
                return null;
            }
        }

        private static Version AssemblyVersion => typeof(Common).Assembly.GetName().Version ?? new Version(1, 0, 0, 0);

        public static string App_Name => infoValue("CFBundleName") ?? typeof(Common).Assembly.GetName().Name;

        public static string GetApplicationName()
        {
            return infoValue("CFBundleDisplayName") ?? App_Name;
        }

        /// <summary>
        /// The bundle identifier.
        /// </summary>
        public static string GetAppSKU()
        {
            return infoValue("CFBundleIdentifier") ?? App_Name;
        }

        /// <summary>
        /// The bundle identifier of the helper that starts the program at login.
        /// </summary>
        public static string GarroVikHelperIdentifier => GetAppSKU() + "Helper";

        /// <summary>
        /// The version people see, such as "3.2.1".
        /// </summary>
        public static string GetSoftVersion()
        {
            return infoValue("CFBundleShortVersionString") ?? AssemblyVersion.ToString(3);
        }

        public static string GetSoftVersionDescription()
        {
            return GetSoftVersion();
        }

        /// <summary>
        /// The build number.
        /// </summary>
        public static string GetBundleVersion()
        {
            return infoValue("CFBundleVersion") ?? AssemblyVersion.ToString();
        }

        /// <summary>
        /// The build number as a number (the inner version the update check sends).
        /// </summary>
        public static int GetVersionNumber()
        {
            var bundleVersion = GetBundleVersion();
            return int.TryParse(bundleVersion, out int number) ? number : GetVersionNumber(bundleVersion);
        }

        /// <summary>
        /// A dotted version as one number: major * 100 + minor * 10 + patch, so "13.4" is 1340 and
        /// "7.1.2" is 712. A part that does not start with digits counts as 0.
        /// </summary>
        public static int GetVersionNumber(string version)
        {
            int result = 0;
            if (!string.IsNullOrEmpty(version))
            {
                var parts = version.Trim().Split('.');
                int[] weights = { 100, 10, 1 };
                for (int i = 0; i < parts.Length && i < weights.Length; i++)
                {
                    var digits = new string(parts[i].TakeWhile(char.IsDigit).ToArray());
                    if (int.TryParse(digits, out int value))
                    {
                        result += value * weights[i];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A beta build says so in its version.
        /// </summary>
        public static bool IsBeta => GetSoftVersion().Contains("beta", StringComparison.OrdinalIgnoreCase)
            || GetBundleVersion().Contains("beta", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The distribution channel; "0" is the program's own download.
        /// </summary>
        public static string GetChannelID()
        {
            return infoValue("ChannelID") ?? "0";
        }

        private static bool? _isDebug;

        /// <summary>
        /// Use the test servers. Kept as a marker file in the documents folder, so a switch lasts
        /// over the restart that follows it.
        /// </summary>
        public static bool IsDebug
        {
            get
            {
                if (_isDebug == null)
                {
                    try
                    {
                        _isDebug = File.Exists(Path.Combine(Folder.DocumentFolder, "debug.dll"));
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Warning(ex, "Common.IsDebug");
                        _isDebug = false;
                    }
                }
                return _isDebug.Value;
            }
            set
            {
                _isDebug = value;
                try
                {
                    var marker = Path.Combine(Folder.DocumentFolder, "debug.dll");
                    if (value)
                    {
                        File.Create(marker).Close();
                    }
                    else
                    {
                        File.Delete(marker);
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Warning(ex, "Common.IsDebug");
                }
            }
        }

        /// <summary>
        /// Use the named home host instead of its fixed address even in release. No build in this
        /// tree sets it.
        /// </summary>
        public static bool IsWelmero { get; set; }

        public static int GetCurrentApplicationPid()
        {
            return Environment.ProcessId;
        }
        #endregion

        #region This computer
        // There is no macOS on this host. OSVersion and GetMacOSVersion give the version the host
        // reports (on a Mac, the macOS version). The IsLessMacOS/IsMacOS checks pick workarounds for
        // older or particular macOS releases; a host that is not macOS is none of those, so there
        // they all answer false.
        public static Version OSVersion => Environment.OSVersion.Version;

        private static bool isMacOS => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

        private static bool isLessMacOS(int major, int minor)
        {
            return isMacOS && OSVersion < new Version(major, minor);
        }

        public static bool IsLessMacOS10x08() => isLessMacOS(10, 8);

        public static bool IsLessMacOS10x10() => isLessMacOS(10, 10);

        public static bool IsLessMacOS10x11() => isLessMacOS(10, 11);

        public static bool IsLessMacOS10x12() => isLessMacOS(10, 12);

        public static bool IsLessMacOS10x13() => isLessMacOS(10, 13);

        public static bool IsLessMacOS10x14() => isLessMacOS(10, 14);

        public static bool IsLessMacOS10x15() => isLessMacOS(10, 15);

        /// <summary>
        /// Before macOS 11 (which older programs see as 10.16).
        /// </summary>
        public static bool IsLessMacOS10x16() => isLessMacOS(10, 16);

        public static bool IsMacOS10x136() => isMacOS && OSVersion.Major == 10 && OSVersion.Minor == 13 && OSVersion.Build == 6;

        public static bool IsMacOS10x153() => isMacOS && OSVersion.Major == 10 && OSVersion.Minor == 15 && OSVersion.Build == 3;

        public static bool IsMacos12() => isMacOS && OSVersion.Major == 12;

        public static string GetMacOSVersion()
        {
            return GetMacOSVersion(3);
        }

        /// <summary>
        /// The first fieldCount parts of the version, as many as the host gives.
        /// </summary>
        public static string GetMacOSVersion(int fieldCount)
        {
            var version = OSVersion;
            int defined = version.Revision >= 0 ? 4 : version.Build >= 0 ? 3 : 2;
            return version.ToString(Math.Max(1, Math.Min(fieldCount, defined)));
        }

        private static readonly Dictionary<string, string> _macOSNames = new Dictionary<string, string>
        {
            { "10.8", "Mountain Lion" }, { "10.9", "Mavericks" }, { "10.10", "Yosemite" },
            { "10.11", "El Capitan" }, { "10.12", "Sierra" }, { "10.13", "High Sierra" },
            { "10.14", "Mojave" }, { "10.15", "Catalina" }, { "11", "Big Sur" }, { "12", "Monterey" },
            { "13", "Ventura" }, { "14", "Sonoma" }, { "15", "Sequoia" }
        };

        /// <summary>
        /// The release name of a macOS version ("10.15" is Catalina; from 11 on the major number
        /// alone names it). Another version is given back as it is.
        /// </summary>
        public static string GetMacOSName(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return string.Empty;
            }
            if (_macOSNames.TryGetValue(version, out var name) || _macOSNames.TryGetValue(version.Split('.')[0], out name))
            {
                return name;
            }
            return version;
        }

        public static string GetComputerName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Running interfaces other than loopback, those with a gateway first.
        /// </summary>
        private static IEnumerable<NetworkInterface> activeInterfaces()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(ni => ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .OrderBy(ni => ni.GetIPProperties().GatewayAddresses.Count > 0 ? 0 : 1)
                    .ToList();
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Common.activeInterfaces");
                return Enumerable.Empty<NetworkInterface>();
            }
        }

        /// <summary>
        /// This computer's IPv4 address on its network, or string.Empty when it has none.
        /// </summary>
        public static string GetIPAddress()
        {
            foreach (var ni in activeInterfaces())
            {
                var address = ni.GetIPProperties().UnicastAddresses
                    .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                if (address != null)
                {
                    return address.Address.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The hardware address of the main interface as 12 hex digits, or string.Empty.
        /// </summary>
        public static string GetMacAddress()
        {
            foreach (var ni in activeInterfaces())
            {
                var address = ni.GetPhysicalAddress();
                if (address != null && address.GetAddressBytes().Length > 0)
                {
                    return address.ToString();
                }
            }
            return string.Empty;
        }

        private static string readFirstLine(params string[] files)
        {
            foreach (var file in files)
            {
                try
                {
                    if (File.Exists(file))
                    {
                        var line = File.ReadLines(file).FirstOrDefault()?.Trim();
                        if (!string.IsNullOrEmpty(line))
                        {
                            return line;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Some of these files are readable by root only.
                    Serilog.Log.Debug(ex, "Common.readFirstLine {0}", file);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The host's machine id (the counterpart of the Mac's platform UUID) in UUID form, or
        /// string.Empty.
        /// </summary>
        public static string GetMacUUID()
        {
            var id = readFirstLine("/etc/machine-id", "/var/lib/dbus/machine-id");
            return Guid.TryParseExact(id, "N", out var guid) ? guid.ToString("D").ToUpperInvariant() : id;
        }

        /// <summary>
        /// Unique id of this computer in requests made before sign-in.
        /// </summary>
        public static string Unique_ID => GetMacUUID();

        public static string GetMacSerialNumber()
        {
            return readFirstLine("/sys/class/dmi/id/product_serial");
        }

        public static string GetMacModel()
        {
            return readFirstLine("/sys/class/dmi/id/product_name");
        }

        /// <summary>
        /// The drivers of the display adapters, or string.Empty.
        /// </summary>
        public static string GetGraphicsInfo()
        {
            var drivers = new List<string>();
            try
            {
                if (Directory.Exists("/sys/class/drm"))
                {
                    foreach (var card in Directory.GetDirectories("/sys/class/drm", "card*").Where(d => !Path.GetFileName(d).Contains('-')))
                    {
                        var uevent = Path.Combine(card, "device", "uevent");
                        if (File.Exists(uevent))
                        {
                            drivers.AddRange(File.ReadLines(uevent).Where(l => l.StartsWith("DRIVER=")).Select(l => l.Substring(7)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Common.GetGraphicsInfo");
            }
            return string.Join(", ", drivers.Distinct());
        }

        /// <summary>
        /// The main screen's size in points, as "width x height".
        /// </summary>
        public static string GetMainScreenSize()
        {
            var screen = NSScreen.MainScreen;
            return screen == null ? string.Empty : string.Format("{0}x{1}", screen.Frame.Width, screen.Frame.Height);
        }
        #endregion

        #region Logging
        public static void LogException(string strPrint, string funcTitle = "")
        {
            Serilog.Log.Warning("{0} {1}", funcTitle, strPrint);
        }

        public static void LogException(Exception ex, string funcTitle = "")
        {
            Serilog.Log.Warning(ex, "{0}", funcTitle);
        }

        public static void Log(string strLog, string funcTitle = "")
        {
            Serilog.Log.Information("{0} {1}", funcTitle, strLog);
        }
        #endregion

        #region Strings and values
        public static string NewGuid()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static string RandomBoundary()
        {
            return "----------" + DateTime.Now.Ticks.ToString("x");
        }

        public static bool MailIsValid(string mail)
        {
            return !string.IsNullOrEmpty(mail) && Regex.IsMatch(mail, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static T GetValue<T>(object value, T defaultValue)
        {
            return LocalizationExtensions.GetValue(value, defaultValue);
        }

        /// <summary>
        /// The number in the text: its digits, with a leading minus and one decimal point kept.
        /// </summary>
        public static string GetDigit(string value)
        {
            var result = new StringBuilder();
            if (!string.IsNullOrEmpty(value))
            {
                bool point = false;
                foreach (var c in value.Trim())
                {
                    if (char.IsDigit(c))
                    {
                        result.Append(c);
                    }
                    else if (c == '-' && result.Length == 0)
                    {
                        result.Append(c);
                    }
                    else if (c == '.' && !point)
                    {
                        point = true;
                        result.Append(c);
                    }
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// The text as a whole number (a fraction is cut off); 0 when it holds none.
        /// </summary>
        public static long GetLong(string value)
        {
            if (long.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long result))
            {
                return result;
            }
            if (double.TryParse(GetDigit(value), NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
                && number >= long.MinValue && number <= long.MaxValue)
            {
                return (long)number;
            }
            return 0;
        }

        public static void WaitSeconds(int seconds, string fromModule)
        {
            Utility.WaitSeconds(seconds, fromModule);
        }
        #endregion

        #region Hex, hashes and DES
        public static string ToHexString(byte[] data)
        {
            return data == null ? string.Empty : Convert.ToHexString(data).ToLowerInvariant();
        }

        public static byte[] FromHexString(string strData)
        {
            return Utility.FromHexString(strData);
        }

        /// <summary>
        /// MD5 of the UTF-8 text, as 32 lowercase hex digits.
        /// </summary>
        public static string GetHashString(string value)
        {
            return ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty)));
        }

        /// <summary>
        /// The DES key shared with a device: the device key (hex, 8 bytes) with each byte xor-ed
        /// with the token's bytes in turn, as hex.
        /// </summary>
        public static string XorDk(string token, string enKey)
        {
            var key = FromHexString(enKey.Substring(0, 16));
            var tokenBytes = Encoding.UTF8.GetBytes(token);
            for (int i = 0; i < key.Length && tokenBytes.Length > 0; i++)
            {
                key[i] ^= tokenBytes[i % tokenBytes.Length];
            }
            return ToHexString(key);
        }

        public static string EncryptDES(string strEncrypt, string strKey, string strIV)
        {
            return Utility.EncryptDES(strEncrypt, strKey, strIV);
        }

        public static byte[] EncryptDES(byte[] arrEncrpt, byte[] rgbKey, byte[] rgbIV)
        {
            return Utility.EncryptDES(arrEncrpt, rgbKey, rgbIV);
        }

        /// <summary>
        /// null when the data cannot be encrypted.
        /// </summary>
        public static byte[] EncryptDES(byte[] data, byte[] rgbKey, byte[] rgbIV, CipherMode mode, PaddingMode padding)
        {
            try
            {
                using (var des = DES.Create())
                {
                    des.Mode = mode;
                    des.Padding = padding;
                    using (var encryptor = des.CreateEncryptor(rgbKey, rgbIV))
                    {
                        return encryptor.TransformFinalBlock(data, 0, data.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Common.EncryptDES");
                return null;
            }
        }

        public static string DecryptDES(string strDecrypt, string strKey, string strIV)
        {
            return Utility.DecryptDES(strDecrypt, strKey, strIV);
        }

        /// <summary>
        /// null when the data cannot be decrypted with this key.
        /// </summary>
        public static byte[] DecryptDES(byte[] data, byte[] rgbKey, byte[] rgbIV, CipherMode mode, PaddingMode padding)
        {
            try
            {
                using (var des = DES.Create())
                {
                    des.Mode = mode;
                    des.Padding = padding;
                    using (var decryptor = des.CreateDecryptor(rgbKey, rgbIV))
                    {
                        return decryptor.TransformFinalBlock(data, 0, data.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Debug(ex, "Common.DecryptDES");
                return null;
            }
        }
        #endregion

        #region Memory
        public static IntPtr CreateIntPtr(IntPtr ptr, uint offset)
        {
            return IntPtr.Add(ptr, (int)offset);
        }

        /// <summary>
        /// The length bytes at ptr, as hex.
        /// </summary>
        public static string IntPtrReadAsHex(IntPtr ptr, int length)
        {
            if (ptr == IntPtr.Zero || length <= 0)
            {
                return string.Empty;
            }
            var data = new byte[length];
            Marshal.Copy(ptr, data, 0, length);
            return ToHexString(data);
        }
        #endregion

        #region Files
        /// <summary>
        /// Writes the value to the file as XML.
        /// </summary>
        public static void Serialize<T>(string file, T value)
        {
            try
            {
                Folder.CreateFolder(Path.GetDirectoryName(file));
                using (var stream = File.Create(file))
                {
                    new XmlSerializer(typeof(T)).Serialize(stream, value);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Common.Serialize {0}", file);
            }
        }

        /// <summary>
        /// Reads a value written by Serialize; default when the file is missing or unreadable.
        /// </summary>
        public static T Deserialize<T>(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    using (var stream = File.OpenRead(file))
                    {
                        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Common.Deserialize {0}", file);
            }
            return default(T);
        }
        #endregion

        #region Other programs
        private static Process startProcess(string launchPath, string currentDirectory, IEnumerable<string> args)
        {
            var info = new ProcessStartInfo(launchPath)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            if (!string.IsNullOrEmpty(currentDirectory))
            {
                info.WorkingDirectory = currentDirectory;
            }
            foreach (var arg in args ?? Enumerable.Empty<string>())
            {
                info.ArgumentList.Add(arg);
            }
            return Process.Start(info);
        }

        /// <summary>
        /// Runs the program and gives what it wrote to standard output; string.Empty when it
        /// cannot be run.
        /// </summary>
        public static string DoTaskAndReturn(string launchPath, params string[] args)
        {
            try
            {
                using (var process = startProcess(launchPath, null, args))
                {
                    process.StandardError.ReadToEndAsync();
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output;
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Common.DoTaskAndReturn {0}", launchPath);
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs the program to its end. msg gets its output and errors; true when it exits with 0.
        /// </summary>
        public static bool DoTask(string launchPath, string currentDirectory, List<string> args, ref string msg)
        {
            try
            {
                using (var process = startProcess(launchPath, currentDirectory, args))
                {
                    var errors = process.StandardError.ReadToEndAsync();
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    msg = output + errors.Result;
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Common.DoTask {0}", launchPath);
                msg = ex.Message;
                return false;
            }
        }
        #endregion
    }
}
