/*
 * Holds a snapshot of machine and application details and fills it in the background when the
 * MySystem type is first used. skMachineInfo is a plain property bag, and skLogicalDisk and
 * skDiskInfo are item types for its drive lists. MySystem's static constructor creates the shared
 * Current instance and then starts a background thread running loadMachineInfo, which assigns
 * properties one by one from Common, OSHelper, IniHelper, Environment and culture settings. Code
 * that reads Current soon after first touching MySystem can see unset values until that thread
 * finishes. Init has an empty body; calling it only forces the static constructor to run.
 */
using System;
using System.Threading;
using quameVik.CoreFoundation;
using System.Runtime.InteropServices;
using System.Timers;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace quameVik.CoreModule
{
    public class skMachineInfo
    {


        private string _Version;
        private int _BulidVersion;
        private string _OS;

        private string _OSDisplayVersion;

        private string _CpuID;

        private string _BaseBoardSerialNumber;
        private string _BIOSSerialNumber;

        private string _UUID;
        private string _DeviceModel;
        private string _MACAddress;

        private string _SoundDeviceID;

        private string _ProductId;

        private string _InnerIp;
        private string _MachineGuid;
        private string _ComputerName;
        private string _OSVersion;


        private string _OSInnerVersion;
        private string _OSBit;
        private string _AppBit;

        private string _DefaultUserAgent;

        private string _Channel;
        private int _TimeZone;
        private string _HL;

        private string _Lan;
        /// <summary>
        /// Created empty by the constructor; loadMachineInfo does not add entries to this or to
        /// _Disks.
        /// </summary>
        private List<skLogicalDisk> _LogicalDisks;
        private List<skDiskInfo> _Disks;
        private int _ProjectId;

        public string Version
        {
            get
            {
                return _Version;
            }

            set
            {
                _Version = value;
            }
        }

        /// <summary>
        /// Filled by Common.GetVersionNumberFour from Version, so it is only meaningful after
        /// Version has been assigned.
        /// </summary>
        public int BulidVersion
        {
            get
            {
                return _BulidVersion;
            }

            set
            {
                _BulidVersion = value;
            }
        }

        public string Os
        {
            get
            {
                return _OS;
            }

            set
            {
                _OS = value;
            }
        }

        public string OSDisplayVersion
        {
            get
            {
                return _OSDisplayVersion;
            }

            set
            {
                _OSDisplayVersion = value;
            }
        }

        public string CpuID
        {
            get
            {
                return _CpuID;
            }

            set
            {
                _CpuID = value;
            }
        }

        public string BaseBoardSerialNumber
        {
            get
            {
                return _BaseBoardSerialNumber;
            }

            set
            {
                _BaseBoardSerialNumber = value;
            }
        }

        public string BIOSSerialNumber
        {
            get
            {
                return _BIOSSerialNumber;
            }

            set
            {
                _BIOSSerialNumber = value;
            }
        }

        public string UUID
        {
            get
            {
                return _UUID;
            }

            set
            {
                _UUID = value;
            }
        }

        public string DeviceModel
        {
            get
            {
                return _DeviceModel;
            }

            set
            {
                _DeviceModel = value;
            }
        }

        public string MACAddress
        {
            get
            {
                return _MACAddress;
            }

            set
            {
                _MACAddress = value;
            }
        }

        public string SoundDeviceID
        {
            get
            {
                return _SoundDeviceID;
            }

            set
            {
                _SoundDeviceID = value;
            }
        }

        public string ProductId
        {
            get
            {
                return _ProductId;
            }

            set
            {
                _ProductId = value;
            }
        }



        public string InnerIp
        {
            get
            {
                return _InnerIp;
            }

            set
            {
                _InnerIp = value;
            }
        }

        public string MachineGuid
        {
            get
            {
                return _MachineGuid;
            }

            set
            {
                _MachineGuid = value;
            }
        }

        public string ComputerName
        {
            get
            {
                return _ComputerName;
            }

            set
            {
                _ComputerName = value;
            }
        }

        public string OSVersion
        {
            get
            {
                return _OSVersion;
            }

            set
            {
                _OSVersion = value;
            }
        }

        public string OSInnerVersion
        {
            get
            {
                return _OSInnerVersion;
            }

            set
            {
                _OSInnerVersion = value;
            }
        }

        /// <summary>
        /// Describes the operating system from Common.IsOS_Of_64Bit as "x64" or "x86"; AppBit holds
        /// the same kind of value taken from Common.IsX64.
        /// </summary>
        public string OSBit
        {
            get
            {
                return _OSBit;
            }

            set
            {
                _OSBit = value;
            }
        }

        public string AppBit
        {
            get
            {
                return _AppBit;
            }

            set
            {
                _AppBit = value;
            }
        }

        public string DefaultUserAgent
        {
            get
            {
                return _DefaultUserAgent;
            }

            set
            {
                _DefaultUserAgent = value;
            }
        }



        public string Channel
        {
            get
            {
                return _Channel;
            }

            set
            {
                _Channel = value;
            }
        }

        /// <summary>
        /// UTC offset in whole hours; TimeSpan.Hours drops minutes, so a +5:30 zone is stored as 5
        /// and -3:30 as -3.
        /// </summary>
        public int TimeZone
        {
            get
            {
                return _TimeZone;
            }

            set
            {
                _TimeZone = value;
            }
        }

        /// <summary>
        /// Language code from CheckLanguage, so one of "en", "zh-cn" or "zh-tw".
        /// </summary>
        public string HL
        {
            get
            {
                return _HL;
            }

            set
            {
                _HL = value;
            }
        }

        /// <summary>
        /// Name of the current UI culture, such as "en-US"; unlike HL, it does not come from the
        /// stored Language setting.
        /// </summary>
        public string Lan
        {
            get
            {
                return _Lan;
            }

            set
            {
                _Lan = value;
            }
        }

        public List<skLogicalDisk> LogicalDisks
        {
            get
            {
                return _LogicalDisks;
            }

            set
            {
                _LogicalDisks = value;
            }
        }

        public List<skDiskInfo> Disks
        {
            get
            {
                return _Disks;
            }

            set
            {
                _Disks = value;
            }
        }

        /// <summary>
        /// Integer value of Folder.AppType, assigned by a plain enum cast.
        /// </summary>
        public int ProjectId
        {
            get
            {
                return _ProjectId;
            }

            set
            {
                _ProjectId = value;
            }
        }

        /// <summary>
        /// Starts both lists empty so callers can Add to them without a null check.
        /// </summary>
        public skMachineInfo()
        {
            LogicalDisks = new List<skLogicalDisk>();
            Disks = new List<skDiskInfo>();
        }
    }

    /// <summary>
    /// Pairs a drive letter with a serial number, both as unvalidated strings.
    /// </summary>
    public class skLogicalDisk
    {
        private string _DriveLetter;
        private string _Serialnumber;

        public string DriveLetter
        {
            get
            {
                return _DriveLetter;
            }

            set
            {
                _DriveLetter = value;
            }
        }

        public string Serialnumber
        {
            get
            {
                return _Serialnumber;
            }

            set
            {
                _Serialnumber = value;
            }
        }
    }
    /// <summary>
    /// Describes one physical disk; Size and LogicalDisk are kept as strings, not numbers or
    /// references.
    /// </summary>
    public class skDiskInfo
    {
        private string _DiskDrive;
        private string _DeviceID;
        private string _InterfaceType;
        private string _Serialnumber;

        private string _LogicalDisk;

        private string _Size;

        public string DiskDrive
        {
            get
            {
                return _DiskDrive;
            }

            set
            {
                _DiskDrive = value;
            }
        }

        public string DeviceID
        {
            get
            {
                return _DeviceID;
            }

            set
            {
                _DeviceID = value;
            }
        }

        public string InterfaceType
        {
            get
            {
                return _InterfaceType;
            }

            set
            {
                _InterfaceType = value;
            }
        }

        public string Serialnumber
        {
            get
            {
                return _Serialnumber;
            }

            set
            {
                _Serialnumber = value;
            }
        }

        public string LogicalDisk
        {
            get
            {
                return _LogicalDisk;
            }

            set
            {
                _LogicalDisk = value;
            }
        }

        public string Size
        {
            get
            {
                return _Size;
            }

            set
            {
                _Size = value;
            }
        }
    }

    public class MySystem
    {
        /// <summary>
        /// Runs once, on first access to MySystem. Current is assigned before the thread starts, so
        /// loadMachineInfo never sees a null Current.
        /// </summary>
        static MySystem()
        {
            Current = new skMachineInfo();
            // As a background thread it does not keep the process alive; if the application exits
            // first, loading simply stops.
            Thread thd = new Thread(loadMachineInfo) { IsBackground = true };
            thd.Start();
        }

        /// <summary>
        /// Empty on purpose of effect only: calling it triggers the static constructor and starts
        /// the background load.
        /// </summary>
        public static void Init()
        {
           
        }

        /// <summary>
        /// Only the static constructor assigns it. Its properties are then changed by the loader
        /// thread with no locking.
        /// </summary>
        public static skMachineInfo Current { get; private set; }

        /// <summary>
        /// All assignments share one try block, so the first exception skips the rest. Example: if
        /// Common.GetMacAddress throws, OSInnerVersion through BaseBoardSerialNumber keep their
        /// default values.
        /// </summary>
        private static void loadMachineInfo()
        {
            try
            {
                // getOSDisplayVersion returns string.Empty, so this property ends up empty.
                Current.OSDisplayVersion = getOSDisplayVersion();
                Current.DefaultUserAgent = GetDefaultUserAgent();
                Current.InnerIp = Common.GetIPAddress();
                Current.ComputerName = Environment.MachineName;
                Current.MACAddress = Common.GetMacAddress();
                Current.OSInnerVersion = OSHelper.Win10ReleaseID.ToString();
                Current.OSBit = Common.IsOS_Of_64Bit() ? "x64" : "x86";
                Current.Version = Common.GetSoftVersion();

				// Depends on Version being assigned on the line before.
				Current.BulidVersion = Common.GetVersionNumberFour(Current.Version);


				Current.AppBit = Common.IsX64 ? "x64" : "x86";
                Current.Channel = Common.GetChannelID();
                Current.TimeZone = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
                Current.Lan = System.Globalization.CultureInfo.CurrentUICulture.Name; ;
                // The Language setting defaults to "US", which matches no case in CheckLanguage
                // and so becomes "en".
                Current.HL = CheckLanguage(IniHelper.GetValue<string>(SettingKey.Language, "US"));
                Current.ProjectId = (int)Folder.AppType;

				Current.BIOSSerialNumber = Common.GetBIOSID();
				Current.BaseBoardSerialNumber = Common.GetBaseBoardSN();

			}

			catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "loadMachineInfo");
            }
        }

        /// <summary>
        /// Matching ignores case through ToLower, and anything unknown maps to "en". Example: "CNS"
        /// gives "zh-cn", "TW" gives "zh-tw", "fr" gives "en". A null langName throws when ToLower
        /// is called.
        /// </summary>
        public static string CheckLanguage(string langName)
        {
            string res = "en";
            switch (langName.ToLower())
            {
                case "en":
                    res = "en";
                    break;
                case "cns":
                    res = "zh-cn";
                    break;
                case "tw":
                    res = "zh-tw";
                    break;
                default:
                    res = "en";
                    break;

            }
            return res;
        }

        /// <summary>
        /// Returns true unconditionally, without checking any hardware.
        /// </summary>
        public static bool IsSupportBluetooth()
        {
            return true;
        }


        /// <summary>
        /// Produces an empty string in every case.
        /// </summary>
        private static string getOSDisplayVersion()
        {
            var res = string.Empty;
            return res;
        }


        /// <summary>
        /// Returns the text form of Environment.OSVersion.
        /// </summary>
        public static string GetOs()
        {
            return Environment.OSVersion.ToString();
        }


        /// <summary>
        /// Returns a fixed token; no browser or system setting is queried.
        /// </summary>
        public static string GetDefaultUserAgent()
        {
            var IEtype = "Trident/7.0";

            return IEtype;
        }
    }
}
