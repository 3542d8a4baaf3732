/*
 * Defines result and event-argument classes that carry data between device, camera and
 * screen-sharing code and its listeners. Most are plain holders whose constructors fill only some
 * properties and leave the rest at defaults, so a handler should rely only on what the constructor
 * it was built with sets. VncSocketMember has real logic: assigning Url parses an IP and port from
 * it, and Init clears that endpoint when the feature mode changes. AirEventArgs and
 * AirLoginEventArgs extend SeldeVia.AirBaseEventArgs, set its inherited fields, and chain
 * constructors so that each longer form adds one value to a shorter one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Mono.Data.Sqlite;
using Foundation;

using Newtonsoft.Json;
using System.Security.Cryptography;


namespace GarroVik
{
    #region [ ExecuteVDSResult ]
    public class ExecuteVDSResult
    {
        private VDSResultEnum _Code;
        private string _MqttKey;

        #region Property
        public VDSResultEnum Code
        {
            get { return _Code; }
            set { _Code = value; }
        }

        public string MqttKey
        {
            get { return _MqttKey; }
            set { _MqttKey = value; }
        }
        #endregion

        /// <summary>
        /// Starts as Unknow with an empty MqttKey, so a result that is never filled in reads as
        /// unknown rather than carrying a null key.
        /// </summary>
        public ExecuteVDSResult()
        {
            this.Code = VDSResultEnum.Unknow;
            this.MqttKey = "";
        }
    }

    #endregion

    #region [ ExecuteCameraResult ]
    public class ExecuteCameraResult
    {
        private CameraResultEnum _Code;
        private int _CameraCount;
        private int _Orientation;
        private int _CameraId;
        /// <summary>
        /// The nullable flags let null mean "not reported", as distinct from false. Only IsSupport
        /// gets a value in the parameterless constructor.
        /// </summary>
        private bool? _IsSupport;
        private bool? _HasPermission;
        private bool? _SupportFlash;
        private bool? _HasRemoteAccess;
        private string _MqttKey;

        /// <summary>
        /// Sets the defaults: Unknow code, zero count and ID, Orientation -99 and IsSupport false.
        /// HasPermission, SupportFlash and HasRemoteAccess stay null.
        /// </summary>
        public ExecuteCameraResult()
        {
            this.Code = CameraResultEnum.Unknow;
            this.CameraCount = 0;
            this.CameraId = 0;
            this.Orientation = -99;
            this.IsSupport = false;
            this.MqttKey = "";
        }

        /// <summary>
        /// Sets only Code, so here MqttKey and all four nullable flags stay null, and Orientation
        /// is 0 rather than -99. Callers reading those values must allow for that.
        /// </summary>
        public ExecuteCameraResult(CameraResultEnum defaultCode)
        {
            this.Code = defaultCode;
        }

        #region Property
        public CameraResultEnum Code
        {
            get { return _Code; }
            set { _Code = value; }
        }

        public int CameraCount
        {
            get { return _CameraCount; }
            set { _CameraCount = value; }
        }

        public int Orientation
        {
            get { return _Orientation; }
            set { _Orientation = value; }
        }

        public int CameraId
        {
            get { return _CameraId; }
            set { _CameraId = value; }
        }

        public bool? IsSupport
        {
            get { return _IsSupport; }
            set { _IsSupport = value; }
        }

        public bool? HasPermission
        {
            get { return _HasPermission; }
            set { _HasPermission = value; }
        }

        public bool? SupportFlash
        {
            get { return _SupportFlash; }
            set { _SupportFlash = value; }
        }

        public bool? HasRemoteAccess
        {
            get { return _HasRemoteAccess; }
            set { _HasRemoteAccess = value; }
        }

        public string MqttKey
        {
            get { return _MqttKey; }
            set { _MqttKey = value; }
        }
        #endregion
    }

    #endregion

    #region [ VncSocketMember ]

    public class VncSocketMember
    {
        /// <summary>
        /// Feature mode this endpoint belongs to; Init compares against it to decide whether the
        /// stored Url is kept.
        /// </summary>
        private SeldeVia.AirFeatureTypeEnum _Mode;
        private string _ip;
        private int _port;
        private string _Url;

        #region Property
        public string IP
        {
            get { return this._ip; }
        }

        public int Port
        {
            get { return this._port; }
        }

        public string Url
        {
            get { return this._Url; }
            set
            {
                this._Url = value;

                if (value.IsNotEmpty())
                {
                    var uri = value.TrimStart("http://").TrimStart("/fbs/").Split(':');
                    if (uri != null && uri.Length == 2)
                    {
                        this._ip = uri[0];
                        this._port = uri[1].ToInt32();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Emptiness is judged by Url alone, not by IP or Port.
        /// </summary>
        public bool IsEmpty()
        {
            return this.Url.IsEmpty();
        }

        /// <summary>
        /// Assigning an empty Url does not touch IP and Port, because the setter parses only
        /// non-empty values, so both are reset here explicitly.
        /// </summary>
        public void SetEmpty()
        {
            this.Url = "";
            this._ip = "";
            this._port = 0;
        }

        /// <summary>
        /// Clears the endpoint only when the mode differs from the current one; calling Init again
        /// with the same mode keeps the stored Url, IP and Port. A fresh instance starts in
        /// AirMirror, so Init(AirMirror) leaves it as it is.
        /// </summary>
        public void Init(SeldeVia.AirFeatureTypeEnum mode)
        {
            if (this._Mode != mode)
            {
                this.SetEmpty();
                this._Mode = mode;
            }
        }

        /// <summary>
        /// Port keeps its default 0, so a new instance matches the state SetEmpty produces.
        /// </summary>
        public VncSocketMember()
        {
            this._Mode = SeldeVia.AirFeatureTypeEnum.AirMirror;
            this._ip = "";
            this._Url = "";
        }
    }

    #endregion

    #region Class AirDeviceStatusArgs
    public class AirDeviceStatusArgs : System.EventArgs
    {
        private string _PropName;
        private AirMsgType _MsgType;
        private int _Value;
        private AirDevice _Device;
        private SeldeVia.AirDeviceStatus _Status;

        public string PropertyName
        {
            get { return _PropName; }
            set { _PropName = value; }
        }

        /// <summary>
        /// No constructor sets MsgType, so it holds its enum default unless it is assigned after
        /// construction.
        /// </summary>
        public AirMsgType MsgType
        {
            get { return _MsgType; }
            set { _MsgType = value; }
        }

        public int Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        public AirDevice Device
        {
            get { return _Device; }
            set { _Device = value; }
        }

        public SeldeVia.AirDeviceStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        /// <summary>
        /// This status form leaves PropertyName null and Value 0.
        /// </summary>
        public AirDeviceStatusArgs(AirDevice dev, SeldeVia.AirDeviceStatus status)
        {
            this.Device = dev;
            this.Status = status;
        }

        /// <summary>
        /// This property-change form leaves Status at its enum default. The three-argument overload
        /// chains here and then adds Value.
        /// </summary>
        public AirDeviceStatusArgs(AirDevice dev, string propName)
        {
            this.Device = dev;
            this.PropertyName = propName;
        }

        public AirDeviceStatusArgs(AirDevice dev, string propName, int value)
            : this(dev, propName)
        {
            this.Value = value;
        }
    }
    #endregion	//Class AirDeviceStatusArgs


    #region Class AirDeviceIconArgs
    public class AirDeviceIconArgs : System.EventArgs
    {
        private AirDevice _Device;
        private AppKit.NSImage _Icon;
        private string _imgfile;

        public AirDevice Device
        {
            get { return _Device; }
            set { _Device = value; }
        }

        public AppKit.NSImage Icon
        {
            get { return _Icon; }
            set { _Icon = value; }
        }

        /// <summary>
        /// Either Icon or DeviceImageFile is set, depending on the constructor used, and the other
        /// stays null, so handlers need to check which one arrived.
        /// </summary>
        public AirDeviceIconArgs(AirDevice dev, AppKit.NSImage icon)
        {
            this.Device = dev;
            this.Icon = icon;
        }

        public AirDeviceIconArgs(AirDevice dev, string imgfile)
        {
            this.Device = dev;
            this.DeviceImageFile = imgfile;
        }

        public string DeviceImageFile
        {
            get { return _imgfile; }
            set { _imgfile = value; }
        }
    }
    #endregion	//Class AirDeviceIconArgs


    #region ### Class AirLoginEventArgs ###
    public class AirLoginEventArgs : AirEventArgs
    {
        /// <summary>
        /// Both constructors only forward to AirEventArgs, which stores the message type and, in
        /// the second form, Msg.
        /// </summary>
        public AirLoginEventArgs(AirMsgType t) : base(t)
        {
        }

        public AirLoginEventArgs(AirMsgType t, object msg)
            : base(t, msg)
        {
        }
    }
    #endregion


    #region Class AirEventArgs
    public class AirEventArgs : SeldeVia.AirBaseEventArgs
    {
        private AirDevice _Device;
        private AirMsgType _Type;


        #region Property
        public AirDevice Device
        {
            get { return _Device; }
            set { _Device = value; }
        }

        public AirMsgType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
        #endregion


        public AirEventArgs() : base()
        {
        }

        /// <summary>
        /// These forms fill inherited base fields (CallFrom, ItemKey, ErrorCode, Error) and leave
        /// Type and Device at their defaults.
        /// </summary>
        public AirEventArgs(string callFrom)
        {
            this.CallFrom = callFrom;
        }

        public AirEventArgs(string callFrom, string itemKey)
        {
            this.CallFrom = callFrom;
            this.ItemKey = itemKey;
        }

        public AirEventArgs(int errCode, string errMsg)
        {
            this.ErrorCode = errCode;
            this.Error = errMsg;
        }

        /// <summary>
        /// The chain below builds up from here: each longer overload calls the next shorter one and
        /// then sets one more value. As a result, (t, msg, dev, errMsg) ends with Type, Msg, Device
        /// and Error all set.
        /// </summary>
        public AirEventArgs(AirMsgType t)
        {
            this._Type = t;
        }

        public AirEventArgs(AirMsgType t, object msg)
            : this(t)
        {
            this.Msg = msg;
        }

        public AirEventArgs(AirMsgType t, object msg, AirDevice dev) : this(t, msg)
        {
            this._Device = dev;
        }

        public AirEventArgs(AirMsgType t, object msg, AirDevice dev, string errMsg)
            : this(t, msg, dev)
        {
            this.Error = errMsg;
        }
    }
    #endregion	//Class AirEventArgs


    #region ### Class AirImageArgs ###
    public class AirImageArgs : EventArgs
    {
        private string _ApkID;
        private AppKit.NSImage _Icon;

        public string ApkID
        {
            get { return _ApkID; }
            set { _ApkID = value; }
        }

        public AppKit.NSImage Icon
        {
            get { return _Icon; }
            set { _Icon = value; }
        }

        /// <summary>
        /// Both values are stored as passed in, with no checks, so either may be null.
        /// </summary>
        public AirImageArgs(string apkid, AppKit.NSImage icon)
        {
            this.ApkID = apkid;
            this.Icon = icon;
        }
    }
    #endregion


    #region Class AirScreenshotArgs
    public class AirScreenshotArgs : System.EventArgs
    {
        private AirDevice _Device;
        private bool _LockScreen;
        private List<VncScreenshot> _Screenshots;
        private bool _SocketError;
        private SeldeVia.ScreenRotationEnum _Rotation;
        private bool _ImeVisibility;
        private string _ShowIme;
        private bool _HideIme;


        #region Property
        public AirDevice Device
        {
            get { return _Device; }
            set { _Device = value; }
        }

        public bool LockScreen
        {
            get { return _LockScreen; }
            set { _LockScreen = value; }
        }

        public List<VncScreenshot> Screenshots
        {
            get { return _Screenshots; }
            set { _Screenshots = value; }
        }

        public bool SocketError
        {
            get { return _SocketError; }
            set { _SocketError = value; }
        }

        public SeldeVia.ScreenRotationEnum Rotation
        {
            get { return _Rotation; }
            set { _Rotation = value; }
        }

        /// <summary>
        /// ShowIme is backed by the bool _ImeVisibility, while ShowText holds the string field
        /// _ShowIme.
        /// </summary>
        public bool ShowIme
        {
            get { return _ImeVisibility; }
            set { _ImeVisibility = value; }
        }

        public string ShowText
        {
            get { return _ShowIme; }
            set { _ShowIme = value; }
        }

        public bool HideIme
        {
            get { return _HideIme; }
            set { _HideIme = value; }
        }
        #endregion

        /// <summary>
        /// Screenshots starts as an empty list and ShowText as an empty string, so handlers can
        /// iterate and read without null checks. The bool flags start false.
        /// </summary>
        public AirScreenshotArgs() : base()
        {
            this.Screenshots = new List<VncScreenshot>();
            this.ShowText = string.Empty;
        }

        /// <summary>
        /// Produces the same initial state as the parameterless form, with SocketError taken from
        /// the argument.
        /// </summary>
        public AirScreenshotArgs(bool socketError) : base()
        {
            this.Screenshots = new List<VncScreenshot>();
            this.ShowText = string.Empty;
            this.SocketError = socketError;
        }
    }
    #endregion	//Class AirScreenshotArgs
}
