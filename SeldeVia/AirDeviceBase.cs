/*
 * Holds the description and live state of one cast target device: identity, OS and app versions,
 * cast type, connection status and session tokens. Several setters derive other values as they
 * store: OS_BuildVersion and OS_Version both feed VersionNumber, RS_Key keeps its previous value
 * in Origin_RS_Key, and Status keeps OrignalStatus in step and clears the 7bb token. Name-like
 * getters fall back along a chain down to Model. The Equals overloads match devices by source id,
 * device id with or without colons, or RS key. HouseArrestPath is a plain field holder with no
 * behaviour.
 */
using System;
using Foundation;
using GarroVik;

using Serilog;

namespace SeldeVia
{
    public class AirDeviceBase : NSObject
    {
        private string _OS_BuildVersion = "";
        private string _OS_Version = string.Empty;
        private string _Model = string.Empty;
        private string _Origin_Name = "";
        private string _Name = string.Empty;
        private string _RS_Key = "";
        private AirNetOption _NetOption;
        /// <summary>
        /// _Status and _OrignalStatus start equal and are written together whenever Status changes,
        /// but OrignalStatus also has its own setter, so the two can differ until Status next
        /// changes.
        /// </summary>
        private AirDeviceStatus _Status = AirDeviceStatus.Default;
        private AirDeviceStatus _OrignalStatus = AirDeviceStatus.Default;
        /// <summary>
        /// Emptied by the Status setter whenever the status is OffLine or Default.
        /// </summary>
        private string _TV_Token7bb = string.Empty;
        /// <summary>
        /// Starts true so the first read of IsFirstImage returns true; Reset sets it back.
        /// </summary>
        private bool _IsFirstImage = true;

        public int Index { get; set; }

        public string AccountId { get; set; } = string.Empty;

        public bool IsVip { get; set; } = false;

        public virtual bool? HasUsbPlay { get; set; }

        public bool Microphone_Available { get; set; }
        public bool Speaker_Available { get; set; }

        public CastTypeEnum CastType { get; set; } = CastTypeEnum.CastPlay;

        public bool IsShareCast => CastType == CastTypeEnum.ShareCast;
        public bool IsLiveCast => CastType == CastTypeEnum.LiveCast;

        /// <summary>
        /// ShareCast and LiveCast count as share devices, while AirPlay, UsbPlay and CastPlay count
        /// as cast devices; a cast type outside these five would be neither.
        /// </summary>
        public bool IsShareDevice => CastType == CastTypeEnum.ShareCast || CastType == CastTypeEnum.LiveCast;

        public bool IsCastDevice => CastType == CastTypeEnum.AirPlay || CastType == CastTypeEnum.UsbPlay || CastType == CastTypeEnum.CastPlay;
        public bool IsAirPlay => CastType == CastTypeEnum.AirPlay;
        public bool IsUsbPlay => CastType == CastTypeEnum.UsbPlay;
        public bool IsCastPlay => CastType == CastTypeEnum.CastPlay;
        /// <summary>
        /// 是否使用WebRTC通信，一对一ShareCast和Cast
        /// </summary>
        public virtual bool IsWebRTC
        {
            get
            {
                // Only CastPlay and ShareCast give true, so LiveCast, AirPlay and UsbPlay do not;
                // subclasses may override this.
                return CastType == CastTypeEnum.CastPlay ||
                       CastType == CastTypeEnum.ShareCast;
            }
        }

        public virtual string DeviceID { get; set; }

        public string SourceID { get; set; }

        public string OS_BuildVersion
        {
            get => _OS_BuildVersion;
            set
            {
                _OS_BuildVersion = value;
                // VersionNumber is only guessed from the build string while it is still 0, so a
                // number set earlier through OS_Version is kept. The comparison is
                // case-insensitive and by culture: a build after "43c" up to "44c" gives 1340, and
                // a later one, such as "44d", gives 1400.
                if (VersionNumber == 0 && string.Compare(value, "43c", true) > 0 && string.Compare(value, "44c", true) <= 0)
                    VersionNumber = 1340;
                if (VersionNumber == 0 && string.Compare(value, "44c", true) > 0)
                    VersionNumber = 1400;
            }
        }

        public string OS_Version
        {
            get => _OS_Version;
            set
            {
                _OS_Version = value;
                // VersionNumber is replaced with whatever Common.GetVersionNumber returns, so
                // setting OS_Version after OS_BuildVersion discards the build guess; set before
                // it, the guess only applies if this left the number at 0.
                VersionNumber = Common.GetVersionNumber(value);
            }
        }

        public string Model
        {
            get => _Model;
            set => _Model = value;
        }

        public string[] ProductModel { get; set; } = new string[] { "" };

        public string Origin_Model { get; set; } = "";

        /// <summary>
        /// Falls back to Name, which itself falls back to Model, so the chain is Origin_Name, then
        /// Name, then Model.
        /// </summary>
        public string Origin_Name { get => !_Origin_Name.IsEmpty() ? _Origin_Name : Name; set => _Origin_Name = value; }

        public string Manufacturer { get; set; } = string.Empty;

        public virtual string Name
        {
            get => !_Name.IsEmpty() ? _Name : Model;
            set => _Name = value;
        }

        /// <summary>
        /// RS Key
        /// </summary>
        public string RS_Key
        {
            get => _RS_Key;
            set
            {
                // Origin_RS_Key ends up holding the key from before this assignment, or the new
                // key on the first non-empty set: setting "A", then "B", then "C" leaves
                // Origin_RS_Key as "A", "A", then "B".
                if (_RS_Key.IsNotEmpty())
                {
                    Origin_RS_Key = _RS_Key;
                }
                else
                {
                    Origin_RS_Key = value;
                }
                _RS_Key = value;
            }
        }

        public string Origin_RS_Key { get; set; }

        public string OS_Name { get; set; } = "";


        public string AirPlayHandle { get; set; } = "";

        public AirDeviceType DeviceType { get; set; }

        public CastPlayStateEnum CastPlayState { get; set; }

        public BluetoothDevice BluetoothDevice { get; set; }

        public AirNetOption NetOption
        {
            get
            {
                // Created on first read, so NetOption never returns null; assigning null makes the
                // next read build a fresh AirNetOption.
                if (_NetOption == null)
                {
                    _NetOption = new AirNetOption();
                }
                return _NetOption;
            }
            set => _NetOption = value;
        }

        public virtual int VersionNumber { get; set; }


        /// <summary>
        /// 设备显示的Info
        /// </summary>
        public string Info
        {
            get
            {
                // AirPlay devices show only the name, UsbPlay devices add the device id, and all
                // other cast types also add the RS key.
                if (!IsAirPlay)
                {
                    if (IsUsbPlay)
                    {
                        return $"{Name} {DeviceID}";
                    }
                    else
                    {
                        return $"{Name} {DeviceID} {RS_Key}";
                    }
                }
                else
                {
                    return Name;
                }
            }
        }
        
        public virtual string AppVersion { get; set; } = string.Empty;


        public long Tag { get; set; } = 0;

        public virtual string SDKApiLevel { get; set; } = string.Empty;

        public AirDeviceStatus Status
        {
            get => _Status;
            set
            {
                // OrignalStatus is only overwritten when the status actually changes, so repeating
                // the same status keeps any value set directly on OrignalStatus.
                if (_Status != value)
                {
                    _Status = value;
                    _OrignalStatus = value;
                }


                // Checked even when the status did not change, so assigning OffLine or Default
                // again still clears the token.
                if (_Status == AirDeviceStatus.OffLine || _Status == AirDeviceStatus.Default)
                {
                    _TV_Token7bb = "";
                }
            }
        }

        public AirDeviceStatus OrignalStatus
        {
            get => _OrignalStatus;
            set => _OrignalStatus = value;
        }

        /// <summary>
        /// 7bb token
        /// </summary>
        public string Token7bb
        {
            get => _TV_Token7bb;
            set => _TV_Token7bb = value;
        }

        public bool IsFirstImage
        {
            get
            {
                // A one-shot flag: the first read after construction or Reset returns true and
                // flips it, and every later read returns false. Reading it, even in a debugger,
                // consumes it.
                var result = _IsFirstImage;
                if (_IsFirstImage)
                {
                    _IsFirstImage = false;
                }

                return result;
            }
        }

        public void Reset()
        {
            _IsFirstImage = true;
        }

        public string TargetID { get; set; }

        public string ShareToken { get; set; }

        public bool Equals(AirDeviceBase dev)
        {
            var result = false;
            if (dev != null)
            {
                // The branch depends on this device's CastType, not on dev's. ShareCast devices
                // match on SourceID only; others match on DeviceID, on DeviceID with colons
                // removed ("AA:BB" against "AABB"), or on equal RS keys when both are non-empty.
                if (CastType == CastTypeEnum.ShareCast)
                {
                    result = SourceID.Compare(dev.SourceID) ;
                }
                else
                {
                    result = DeviceID.Compare(dev.DeviceID) 
                             || DeviceID.Replace(":", "").Compare(dev.DeviceID.Replace(":", ""))
                             || RS_Key.IsNotEmpty() && dev.RS_Key.IsNotEmpty() && RS_Key.Compare(dev.RS_Key);
                }
            }

            return result;
        }

        /// <summary>
        /// Without replace, the same match as Equals(dev); with replace, the device ids alone are
        /// compared with colons stripped, as Equals(string, true) does.
        /// </summary>
        public bool Equals(AirDeviceBase dev, bool replace)
        {
            return replace ? Equals(dev?.DeviceID, true) : Equals(dev);
        }

        public bool Equals(string deviceid, bool replace = false)
        {
            var result = false;
            // An empty id never matches, whichever comparison is asked for.
            if (!deviceid.IsEmpty())
            {
                if (replace)
                {
                    result = DeviceID.Replace(":", "").Compare(deviceid.Replace(":", ""));
                }
                else
                {
                    result = DeviceID.Compare(deviceid);
                }
            }
            return result;
        }

    }

    /// <summary>
    /// Fields are public and unencapsulated; XmlPath starts empty and Flag starts as
    /// HouseArrestType.None.
    /// </summary>
    class HouseArrestPath
    {
        public IntPtr Name;
        public int Type;
        public string XmlPath = string.Empty;
        public HouseArrestType Flag = HouseArrestType.None;
    }
}
