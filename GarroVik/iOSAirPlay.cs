/*
 * Hosts the AirPlay receiver through a native library and turns its callbacks into device events.
 * The static constructor copies a struct of six callback delegates into unmanaged memory, and
 * StartService passes that pointer with a JSON settings string to libAirPlayDllHelper.Start.
 * Connection callbacks build or look up AirDevice objects in the AirSocket.Shares lists and raise
 * ConnectChanged; video callbacks wrap raw frames in CGImages for the device's MirrorObject, and
 * audio callbacks raise RenderAudio. Status is shared static state: StartService sets Connected or
 * Error, the no-device StopService sets Open, and each change raises StatusChanged.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SeldeVia;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public class iOSAirPlay
    {
        #region private members
        private static object mLocker = null;
        /// <summary>
        /// Kept in a static field so the delegates whose function pointers were copied into
        /// mHandleAirPlay stay reachable and are not collected.
        /// </summary>
        private static AirPlayCallback mAirPlayCallback;
        /// <summary>
        /// Unmanaged copy of mAirPlayCallback, allocated once in the static constructor and passed
        /// to every Start call.
        /// </summary>
        private static IntPtr mHandleAirPlay = IntPtr.Zero;
        /// <summary>
        /// Captured from ServerName once at type initialization, so later device-name changes in
        /// config do not change Name.
        /// </summary>
        private static string mName = string.Empty;
        private static bool mIsUsbMode = false;
        private static CastPlayStateEnum _airPlayStatus = CastPlayStateEnum.Open;

        /// <summary>
        /// Sequential layout makes the field order below the memory order StructureToPtr writes, so
        /// reordering these fields changes what sits at each slot of the unmanaged block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct AirPlayCallback
        {
            public AirPlayConnectedCallbackDelegate Connected;
            public AirPlayDisconnectedCallbackDelegate Disconnected;
            public AirPlayFailtureCallbackDelegate Failture;
            public AirPlayRenderAudioCallbackDelegate RenderAudio;
            public AirPlayRenderVideoCallbackDelegate RenderVideo;
            public AirPlayCompletedRenderVideoCallbackDelegate CompleteRenderVideo;
        }

        /// <summary>
        /// Each delegate is declared Cdecl, so the function pointers marshaled from them use that
        /// calling convention, and their string parameters are marshaled on each call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void AirPlayConnectedCallbackDelegate(string handle, string remoteDeviceId, string remoteArgs);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void AirPlayDisconnectedCallbackDelegate(string handle, string remoteDeviceId);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void AirPlayFailtureCallbackDelegate(string handle, string remoteDeviceId, int errcode, string errmsg);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void AirPlayRenderAudioCallbackDelegate(string handle, string remoteDeviceId, IntPtr audio_data);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void AirPlayRenderVideoCallbackDelegate(string handle, string remoteDeviceId, IntPtr video_data, int width, int height);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void AirPlayCompletedRenderVideoCallbackDelegate(string handle, string remoteDeviceId, int flag);

        /// <summary>
        /// Raised with a null sender from the native callbacks below; ConnectChanged carries a
        /// device whose CastPlayState tells whether it connected, disconnected or failed.
        /// </summary>
        public static event EventHandler<AirDevice> RenderAudio;
        public static event EventHandler<AirDevice> ConnectChanged;
        public static event EventHandler StatusChanged;

        #endregion

        /// <summary>
        /// Runs once before any static member is used, so mHandleAirPlay is always filled before
        /// StartService can pass it on.
        /// </summary>
        static iOSAirPlay()
        {
            mLocker = new object();
            mName = ServerName;

            mAirPlayCallback.Connected = OnConnected;
            mAirPlayCallback.Disconnected = OnDisconnected;
            mAirPlayCallback.Failture = OnFailture;
            mAirPlayCallback.RenderAudio = OnRenderAudio;
            mAirPlayCallback.RenderVideo = OnRenderVideo;
            mAirPlayCallback.CompleteRenderVideo = OnCompletedRenderVideo;

            // The block holds six delegate fields, each marshaled as a pointer, so it is 48 bytes
            // on a 64-bit process; false is passed because the fresh block holds nothing to free.
            mHandleAirPlay = Marshal.AllocHGlobal(Marshal.SizeOf(mAirPlayCallback));
            Marshal.StructureToPtr(mAirPlayCallback, mHandleAirPlay, false);
        }
        public static bool IsUsbMode
        {
            get { return mIsUsbMode; }
            set { mIsUsbMode = value; }
        }

        private static bool CheckBonjourService()
        {
            return true;
        }
        public static string Name
        {
            get { return mName; }
        }

        /// <summary>
        /// Falls back to the computer name when no device name is configured; either way the result
        /// is App_Name, a dash and that name.
        /// </summary>
        public static string ServerName
        {
            get
            {
                var ss = AirConfig.Shares.DeviceName;
                if (ss.IsEmpty())
                {
                    ss = Common.GetComputerName();
                }
                return $"{Common.App_Name} - {ss}";
            }
        }

        public static string CurrentHandle
        {
            get
            {
                return mstrCurrentHandle;
            }
        }
        private static string mstrCurrentHandle = "";
        /// <summary>
        /// The overloads fill missing arguments with empty strings, which the full overload
        /// replaces with the default service name and a daily log file.
        /// </summary>
        public static bool StartService(string handle)
        {
            return StartService(handle, string.Empty);
        }

        public static bool StartService(string handle, string airPlayServiceName)
        {
            return StartService(handle, airPlayServiceName, string.Empty);
        }

        /// <summary>
        /// Runs lsof -i tcp:&lt;port&gt;; any output means some process has that TCP port open, and
        /// empty output is taken as free.
        /// </summary>
        public static bool PortIsOccupy(int port)
        {
            var str = $"tcp:{port}";
            var val = AirHelper.DoTaskAndReturn("/usr/sbin/lsof", new string[] { "-i", str });
            Log.Debug("PortIsOccupy->{0},{1}", val, port);
            return !val.IsEmpty();
        }

        /// <summary>
        /// Builds a JSON settings string and starts the native service with the callback block.
        /// Status ends as Connected on success and as Error on failure or exception, and either
        /// assignment fires StatusChanged.
        /// </summary>
        public static bool StartService(string handle, string airPlayServiceName, string logFileOfAirPlay)
        {
            bool bRet = false;
            var raopPort = AirConfig.Shares.AirPlay_Raop_Port;
            var airPlayPort = AirConfig.Shares.AirPlay_Port;
            var airMirrorPort = AirConfig.Shares.AirPlay_Mirror_Port;

            // Each loop rereads the configured port whenever lsof reports it in use, and leaves
            // only once the check finds the port free.
            while (true)
            {
                if (PortIsOccupy(raopPort))
                {
                    raopPort = AirConfig.Shares.AirPlay_Raop_Port;
                }
                else
                    break;
            }

            while (true)
            {
                if (PortIsOccupy(airPlayPort))
                {
                    airPlayPort = AirConfig.Shares.AirPlay_Port;
                }
                else
                    break;
            }

            while (true)
            {
                if (PortIsOccupy(airMirrorPort))
                {
                    airMirrorPort = AirConfig.Shares.AirPlay_Mirror_Port;
                }
                else
                    break;
            }

            try
            {
                // Recorded before the native start, so CurrentHandle reflects this handle even
                // when the start fails.
                mstrCurrentHandle = handle;
                if (string.IsNullOrEmpty(logFileOfAirPlay))
                {
                    // One log file per calendar day, named AirPlay followed by the date as year,
                    // month and day digits.
                    logFileOfAirPlay = Path.Combine(Folder.LogsFolder, $"AirPlay{DateTime.Now.ToString("yyyyMMdd")}.log");
                }

                if (string.IsNullOrEmpty(airPlayServiceName))
                {
                    airPlayServiceName = mName;
                }

                var jSettings = new JsonObject();
                jSettings.Add("log_file_name", logFileOfAirPlay);
                jSettings.Add("airserver", airPlayServiceName);
                jSettings.Add("time_out", 3);
                jSettings.Add("fps", 30);
                jSettings.Add("raop_port", raopPort);
                jSettings.Add("airplay_port", airPlayPort);
                jSettings.Add("mirror_port", airMirrorPort);
                jSettings.Add("IpAddr", Common.GetIPAddress());
                jSettings.Add("MacAddr", Common.GetMacAddress());
                var sSettings = JsonParser.SaveString(jSettings);
                bRet = libAirPlayDllHelper.Start(handle, mHandleAirPlay, sSettings);
                Log.Write("StartService->{0}:{1},{2}", handle, bRet, sSettings);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "MyAirplay.StartService");
            }

            Status = bRet ? CastPlayStateEnum.Connected : CastPlayStateEnum.Error;
            return bRet;
        }

        /// <summary>
        /// An empty handle is ignored. The device, temporary ones included, is flagged IsClosing
        /// before the native stop; OnCompletedRenderVideo with flag 1 clears the flag again.
        /// </summary>
        public static void StopService(string handle, string deviceId)
        {
            if (handle.IsEmpty())
                return;
            Log.Write("StopService->{0},deviceId:{1}", handle, deviceId);
            try
            {
                var d = getDevice(deviceId, true);
                if (d != null)
                {
                    d.MirrorObject.IsClosing = true;
                }
                libAirPlayDllHelper.Stop(handle, deviceId);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "MyAirplay.Stop");
            }
        }

        /// <summary>
        /// Empty handles are ignored and native errors are logged rather than thrown.
        /// </summary>
        public static void StopAudio(string handle, string deviceId)
        {
            if (handle.IsEmpty())
                return;
            try
            {
                libAirPlayDllHelper.StopAudio(handle, deviceId);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "MyAirplay.StopAudio");
            }
        }

        /// <summary>
        /// Uses the same guards as StopAudio: empty handles are ignored and errors are only logged.
        /// </summary>
        public static void PlayAudio(string handle, string deviceId)
        {
            if (handle.IsEmpty())
                return;
            try
            {
                libAirPlayDllHelper.PlayAudio(handle, deviceId);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "MyAirplay.PlayAudio");
            }
        }

        /// <summary>
        /// Calls the native stop with an empty handle and device id, then sets Status to Open even
        /// if that call threw.
        /// </summary>
        public static void StopService(string fromModule)
        {
            Log.Write("StopService from {0}", fromModule);
            try
            {
                libAirPlayDllHelper.Stop("", "");
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "MyAirplay.Stop");
            }
            Status = CastPlayStateEnum.Open;
        }


        /// <summary>
        /// The setter fires StatusChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public static CastPlayStateEnum Status
        {
            get { return _airPlayStatus; }
            private set
            {
                _airPlayStatus = value;
                StatusChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True when some cast device other than deviceId already uses this handle, matched with
        /// Compare.
        /// </summary>
        public static bool Exists(string handle, string deviceId)
        {
            var d = AirSocket.Shares.CastDevices.Find((aa) => aa != null && !aa.Equals(deviceId) && aa.AirPlayHandle.Compare(handle));
            return d != null;
        }

        /// <summary>
        /// Searches CastDevices, then TempDevices only when containTemp is set; null entries are
        /// skipped and any exception from the search yields null.
        /// </summary>
        private static AirDevice getDevice(string deviceID, bool containTemp = false)
        {
            try
            {
                if (containTemp)
                {
                    return AirSocket.Shares.CastDevices.Find((aa) => aa != null && aa.Equals(deviceID)) ?? AirSocket.Shares.TempDevices.Find((aa) => aa != null && aa.Equals(deviceID));
                }
                else
                    return AirSocket.Shares.CastDevices.Find((aa) => aa != null && aa.Equals(deviceID));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only flag 1 with a non-empty device id clears IsClosing, on cast or temporary devices;
        /// other flags are only logged.
        /// </summary>
        static void OnCompletedRenderVideo(string handle, string deviceId, int flag)
        {
            if (deviceId.IsNotEmpty() && flag == 1)
            {
                var item = getDevice(deviceId, true);
                if (item != null)
                {
                    item.MirrorObject.IsClosing = false;
                }
            }
            Log.Debug("OnCompletedRenderVideo->handle: {0},DeviceId: {1}, flag: {2}", handle, deviceId, flag);
        }

        /// <summary>
        /// The lock on _nsobject makes connect callbacks build their devices one at a time. The new
        /// device takes its OS, name, model and network fields from the remoteArgs JSON; a model
        /// containing Mac makes it a Mac device, anything else iOS. ConnectChanged receives this
        /// fresh device with a new RS_Key; this method adds it to no list.
        /// </summary>
        static void OnConnected(string handle, string deviceID, string remoteArgs)
        {
            Log.Write("--------------------------------------------- AirPlay Onconnect ----------------------------------------------");
            Log.Information("AirPlay.OnConnected->handle: {0}, DeviceId: {1}", handle, deviceID);

            lock (_nsobject)
            {
                var d = new AirDevice(deviceID);
                var jSettings = JsonParser.ParseString(remoteArgs);
                d.CastPlayState = CastPlayStateEnum.Connected;

                d.OS_BuildVersion = jSettings["osBuildVersion"].ToString();
                d.OS_Name = jSettings["osName"].ToString();
                d.OS_Version = jSettings["osVersion"].ToString();
                d.Name = jSettings["remoteDeviceName"].ToString();
                d.AppVersion = "1100";
                d.Manufacturer = "Apple";
                d.Origin_Model = jSettings["remoteModel"].ToString();
                d.Origin_Name = jSettings["remoteDeviceName"].ToString();
                d.NetOption.IPAddress = jSettings["remoteIP"].ToString();
                d.NetOption.MacAddress = jSettings["remoteMacAddress"].ToString();
                d.NetOption.UseWiFi = true;
                if (d.Origin_Model.Contains("Mac"))
                {
                    d.DeviceType = AirDeviceType.Mac;
                }
                else
                {
                    d.DeviceType = AirDeviceType.iOS;
                }

                d.Status = AirDeviceStatus.Online;
                d.CastType = CastTypeEnum.AirPlay;
                d.RS_Key = Common.NewGuid();
                d.AirPlayHandle = handle;
                ConnectChanged?.Invoke(null, d);
            }
        }

        static void OnDisconnected(string handle, string deviceID)
        {
            // Only CastDevices is searched, so a device still in TempDevices or an unknown one
            // raises no event; a found device is reset to Open before ConnectChanged.
            var d = getDevice(deviceID, false);
            if (d == null)
                return;
            d.CastPlayState = CastPlayStateEnum.Open;
            Log.Information("AirPlay.OnDisconnected->handle: {0},DeviceId: {1}", handle, deviceID);
            ConnectChanged?.Invoke(null, d);
        }

        /// <summary>
        /// Unknown devices get a new AirDevice so the event still has a target. Codes 4086 and 4081
        /// mark the device Error, keep the handle and raise ConnectChanged; -1 logs a service start
        /// failure; every code is logged at the end.
        /// </summary>
        static void OnFailture(string handle, string deviceID, int errcode, string errmsg)
        {
            var d = getDevice(deviceID);
            if (d == null)
            {
                d = new AirDevice(deviceID);
            }
            if (errcode == 4086 || errcode == 4081)
            {
                d.AirPlayHandle = handle;
                d.CastPlayState = CastPlayStateEnum.Error;
                ConnectChanged?.Invoke(null, d);
            }
            else if (errcode == -1)
            {
                Log.Information("start airplay service fail");
            }
            Log.Information("AirPlay.OnFailture->handle: {0},DeviceId: {1}, errmsg: {2}", handle, deviceID, errmsg);
        }

        /// <summary>
        /// Null audio buffers and devices missing from CastDevices are ignored; the event carries
        /// only the device, not the buffer.
        /// </summary>
        static void OnRenderAudio(string handle, string deviceID, IntPtr hAudioData)
        {
            try
            {
                if (hAudioData == IntPtr.Zero)
                    return;
                var d = getDevice(deviceID);
                if (d == null)
                    return;
                RenderAudio?.Invoke(null, d);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "MyAirPlay.OnRenderVideo");
            }
        }

        private static CGColorSpace _colorSpace;
        /// <summary>
        /// Serves as the lock object for OnConnected.
        /// </summary>
        private static NSObject _nsobject = new NSObject();
        /// <summary>
        /// Created on the first frame and shared by the frames of all devices.
        /// </summary>
        private static CGColorSpace colorSpace
        {
            get
            {
                if (_colorSpace == null)
                {
                    _colorSpace = CGColorSpace.CreateDeviceRGB();
                }
                return _colorSpace;
            }
        }

        /// <summary>
        /// Frames with a null buffer or a zero width or height are dropped, and the lookup includes
        /// TempDevices. Rows are read as packed at width times 4 bytes, so a 1920 x 1080 frame is
        /// 8,294,400 bytes at 7680 bytes per row, in BGRA order as the flags below set.
        /// </summary>
        static void OnRenderVideo(string handle, string deviceID, IntPtr hVideoData, int imgWidth, int imgHeight)
        {
            try
            {
                if (hVideoData == IntPtr.Zero || imgWidth == 0 || imgHeight == 0)
                    return;
                var device = getDevice(deviceID, true);
                if (device == null)
                {
                    return;
                }

                var imgDataLength = imgWidth * imgHeight * 4;
                var imageRect = new CGRect(0, 0, imgWidth, imgHeight);

                var bitsPerComponent = (IntPtr)8;
                var bytePerRow = (IntPtr)(imgWidth * 4);
                var bitflag = CGBitmapFlags.ByteOrder32Little | CGBitmapFlags.PremultipliedFirst;
                CGImage cgImage = null;
                // The pool drains autoreleased objects made while wrapping the frame, and the
                // context is disposed once ToImage has produced the image.
                using (var pool = new NSAutoreleasePool())
                {
                    using (var context = new CGBitmapContext(hVideoData, imgWidth, imgHeight, bitsPerComponent, bytePerRow, colorSpace, bitflag))
                    {
                        cgImage = context.ToImage();
                    }
                }

                // Built as on the Android path except that no MsgId is set, and no first-frame
                // device info or screen-sharing message follows here.
                var args = new AirMirrorScreenshotArgs
                {
                    DisplayRect = imageRect,
                    OutputRect = imageRect,
                    IsFirst = device.IsFirstImage,
                    CGImage = cgImage,
                    DataLength = imgDataLength,
                    Rotation = ScreenRotationEnum.Rotation0,
                    FromStream = true,
                    ScreenRotation = ScreenRotationEnum.Rotation0,
                    ImageMode = AirFeatureTypeEnum.Backup_AndroidDirect,
                    CurrentConnect = device.MirrorObject.CurrentConnect,
                    ImageSize = imageRect.Size
                };

                device.MirrorObject.OnScreenshotCallback(args);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "MyAirPlay.OnRenderVideo");
            }
        }

    }
}
