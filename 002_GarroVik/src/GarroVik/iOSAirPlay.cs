/*
 * Connects a native screen-casting receiver library to managed code and turns its callbacks into
 * device objects and events. The static constructor fills a struct of callback delegates and
 * copies it into unmanaged memory once. StartService finds free ports, builds a JSON config and
 * passes the handle, the callback pointer and the config to libAirPlayDllHelper.Start. From then
 * on the native side calls back into the On* handlers: arrivals build an AirDevice and raise
 * ConnectChanged, leaves and some errors update the device state, audio raises RenderAudio, and
 * video frames become CGImages passed to the device's MirrorObject. Devices are looked up in the
 * shared AirSocket.Shares lists, and every Status assignment raises StatusChanged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Timers;

using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Serilog;
using Mono.Data.Sqlite;
using System.Data.Common;
using Newtonsoft.Json;

using GarroVik;
using SeldeVia;
using WebSocket4Net;

namespace GarroVik
{
    public class iOSAirPlay
    {



        /// <summary>
        /// Raised once for each non-null audio buffer whose device is found in CastDevices;
        /// handlers receive only the device, not the buffer pointer.
        /// </summary>
        public static event EventHandler<AirDevice> RenderAudio;
        /// <summary>
        /// The Cdecl attribute makes these delegates callable from the native library, which uses
        /// the C calling convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void              LeaveCallback(string handle, string remoteDeviceId); // for device leave event
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void                ErrorCallback(string handle, string remoteDeviceId, int errcode, string errmsg); // for error event
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void               CloseCallback(string handle, string remoteDeviceId, int flag); // for close event
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void AudioDataCallback(string handle, string remoteDeviceId, IntPtr audio_data); // for audio
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void VideoDataCallback(string handle, string remoteDeviceId, IntPtr video_data, int width, int height); // for video (rgb 32bit)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void ArriveCallback(string handle, string remoteDeviceId, string remoteArgs); // for video/audio arrive event
        /// <summary>
        /// Sequential layout keeps the six delegate fields in declaration order, and StructureToPtr
        /// turns each one into a function pointer, so this order must match what the native library
        /// expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct AirPlayCallbacks
        {
            public ArriveCallback OnArrive; // set connect callback
            public LeaveCallback OnLeave; // set disconnect callback
            public ErrorCallback OnError; // set error callback
            public AudioDataCallback OnAudioData; // set audio data callback
            public VideoDataCallback OnVideoData; // set video data callback
            public CloseCallback OnClose; // set close callback
        }

        //-----------------------------------------------------
        private static object syncLock = new object();
        /// <summary>
        /// Holding the delegates in a static field keeps them reachable, so the garbage collector
        /// cannot free them while native code still holds their function pointers.
        /// </summary>
        private static AirPlayCallbacks callbacks;
        /// <summary>
        /// Unmanaged copy of the callbacks struct, allocated once in the static constructor and
        /// reused by every Start call.
        /// </summary>
        private static IntPtr callbacksPtr = IntPtr.Zero;
        /// <summary>
        /// Filled from ServerName once in the static constructor, so a later change to the
        /// configured device name does not change Name or the default service name.
        /// </summary>
        private static string serviceName = string.Empty;
        private static bool isUsbMode = false;
        /// <summary>
        /// Written only through the Status setter, so each change raises StatusChanged.
        /// </summary>
        private static CastPlayStateEnum status = CastPlayStateEnum.Disconnected;
        /// <summary>
        /// The handle last passed to StartService; it is stored before the native start runs, so it
        /// keeps the new value even if the start fails.
        /// </summary>
        private static string currentHandle = "";
        /// <summary>
        /// Used only as a lock target, so concurrent arrive callbacks build and announce their
        /// devices one at a time.
        /// </summary>
        private static NSObject arriveLock = new NSObject();

        public static event EventHandler<AirDevice> ConnectChanged;
        public static event EventHandler StatusChanged;
        /// <summary>
        /// Created lazily by ColorSpace and then reused for every video frame.
        /// </summary>
        private static CGColorSpace colorSpace;

        public static bool IsUsbMode
        {
            get
            {
                return isUsbMode;
            }

            set
            {
                isUsbMode = value;
            }
        }
        public static string Name
        {
            get
            {
                return serviceName;
            }
        }

        /// <summary>
        /// Falls back to the computer name when no device name is configured; with an empty
        /// DeviceName and a computer named "Desk", the result is "{App_Name}-Desk".
        /// </summary>
        public static string ServerName
        {
            get
            {
                var deviceName = AirConfig.Shares.DeviceName;
                if (deviceName.IsEmpty()) deviceName = Common.GetComputerName();
                return $"{Common.App_Name}-{deviceName}";
        }
        }


        /// <summary>
        /// Runs before any static member of this class is first used, so callbacksPtr is ready
        /// before any StartService call. StructureToPtr is passed false because the freshly
        /// allocated memory holds no old structure to release.
        /// </summary>
        static iOSAirPlay()
        {
            serviceName = ServerName;
            callbacks.OnArrive = OnArriveEvent;
            callbacks.OnLeave = OnLeaveEvent;
            callbacks.OnError = OnErrorEvent;
            callbacks.OnAudioData = OnAudioData;
            callbacks.OnVideoData = OnVideoData;
            callbacks.OnClose = OnCloseEvent;

            callbacksPtr = Marshal.AllocHGlobal(Marshal.SizeOf(callbacks));
            Marshal.StructureToPtr(callbacks, callbacksPtr, false);
        }

        private static bool IsSupported()
        {
            return true;
        }

        public static string CurrentHandle
        {
            get
            {
                return currentHandle;
            }
        }
        /// <summary>
        /// Passes empty strings, which the three-argument overload replaces with the default
        /// service name and log file.
        /// </summary>
        public static bool StartService(string handle)
        {
            return StartService(handle, string.Empty);
        }

        public static bool StartService(string handle, string airPlayServiceName)
        {
            return StartService(handle, airPlayServiceName, string.Empty);
        }

        public static bool PortIsOccupy(int port)
        {
            // Only the local address column is matched, so a socket counts as occupied only when
            // it uses that number as its local port.
            var x = $"netstat -an | awk '$4 ~ /[.:]{port}$/'";
            var s = AirHelper.DoTaskAndReturn("/bin/bash", new[] { "-c", x });
            Log.Debug("[127]> PortIsOccupy : ", s, port);
            return !s.IsEmpty();
        }

        /// <summary>
        /// Picks three free ports, fills defaults for empty arguments, starts the native service
        /// and sets Status to match the result. A failed start or an exception leaves b false, so
        /// Status becomes Disconnected.
        /// </summary>
        public static bool StartService(string handle, string airPlayServiceName, string logFileOfAirPlay)
        {
            var b = false;
            var raop_port = AirConfig.Shares.AirPlay_Raop_Port;
            var mdns_port = AirConfig.Shares.AirPlay_Port;
            var mirror_raop_port = AirConfig.Shares.AirPlay_Mirror_Port;

            // Each loop exits only when netstat shows no match for the port. Each retry reads the
            // config property again, which hands out the next port number on every read.
            while (true)
            {
                if (PortIsOccupy(raop_port) == false) break;
                raop_port = AirConfig.Shares.AirPlay_Raop_Port;
            }
            while (true)
            {
                if (PortIsOccupy(mdns_port) == false) break;
                mdns_port = AirConfig.Shares.AirPlay_Port;
            }
            while (true)
            {
                if (PortIsOccupy(mirror_raop_port) == false) break;
                mirror_raop_port = AirConfig.Shares.AirPlay_Mirror_Port;
            }

            try
            {
                currentHandle = handle;
                if (string.IsNullOrEmpty(logFileOfAirPlay))
                {
                    // The default log name carries a timestamp with brackets and a space, for
                    // example "liblog_yyyy-MM-dd [HH_mm_ss_fff].log", so each start writes its own
                    // file.
                    logFileOfAirPlay = Path.Combine(Folder.LogsFolder, $"liblog_{DateTime.Now.ToString("yyyy-MM-dd [HH_mm_ss_fff]")}.log");
                }
                if (string.IsNullOrEmpty(airPlayServiceName))
                {
                    airPlayServiceName = serviceName;
                }
                // The config holds the three ports chosen above along with this machine's IP and
                // MAC address; it is serialized into one string for the native start call.
                var json = JsonParser.SaveString(new JsonObject
                    {
                        { "log_file", logFileOfAirPlay },
                        { "servername", airPlayServiceName },
                        { "max_slient_num", 3 },
                        { "timeout", 30 },
                        { "tcp_port", raop_port },
                        { "mdns_port", mdns_port },
                        { "mirror_port", mirror_raop_port },
                        { "ip", Common.GetIPAddress() },
                        { "mac", Common.GetMacAddress() },
                        { "debug_mode", 1 },
                    });
                b = libAirPlayDllHelper.Start(handle, callbacksPtr, json);
                Log.Write($"[127]>StartService({handle}) : 开启影音服务成功​ => {b},, Config = {json}");
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "[127]> StartAirPlayService 失败​");
            }

            // Connecting means the service is up but no device has arrived yet. The setter raises
            // StatusChanged even when the value does not change.
            Status = b ? CastPlayStateEnum.Connecting : CastPlayStateEnum.Disconnected;
            return b;
        }


        /// <summary>
        /// Does nothing for an empty handle. The device is marked as closing before the native
        /// stop, and OnCloseEvent clears the mark when the library reports a close with flag 1.
        /// </summary>
        public static void StopService(string handle, string deviceId)
        {
            if (handle.IsEmpty()) return;
            Log.Write($"[127]>StopService() : 关闭影音服务 {handle},{deviceId}");
            try
            {
                // Searches TempDevices as well, so a device that is not yet in CastDevices is
                // still marked.
                var device = FindDevice(deviceId, true);
                if (device != null)
                {
                    device.MirrorObject.IsClosing = true;
                }
                libAirPlayDllHelper.Stop(handle, deviceId);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "[127]> StopAirPlayService 失败");
            }
        }

        public static void StopAudio(string handle, string deviceId)
        {
            if (handle.IsEmpty()) return;
            try
            {
                libAirPlayDllHelper.StopAudio(handle, deviceId);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "[127]> StopAudio 失败");
            }
        }

        public static void PlayAudio(string handle, string deviceId)
        {
            if (handle.IsEmpty()) return;
            try
            {
                libAirPlayDllHelper.PlayAudio(handle, deviceId);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "[127]> PlayAudio 失败");
            }
        }

        /// <summary>
        /// Stops with an empty handle and device id; fromModule is only logged. Status becomes
        /// Disconnected even when Stop throws, because the exception is caught first.
        /// </summary>
        public static void StopService(string fromModule)
        {
            Log.Write($"[127]>StopService() : 关闭影音服务 {fromModule}");
            try
            {
                libAirPlayDllHelper.Stop("","");
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "[127]> StopAirPlayService 失败");
            }

            Status = CastPlayStateEnum.Disconnected;
        }

        public static CastPlayStateEnum Status
        {
            get
            {
                return status;
            }
            // Each assignment raises StatusChanged with a null sender, since the class is static.
            private set
            {
                status = value;
                StatusChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True when a cast device on this handle (by AirPlayHandle.Compare) does not match
        /// deviceId, which means some other device is using the handle.
        /// </summary>
        public static bool Exists(string handle, string deviceId)
        {
            var r = AirSocket.Shares.CastDevices.Find(aa => aa != null && !aa.Equals(deviceId, false) && aa.AirPlayHandle.Compare(handle)) != null;
            return r;
        }

        //-----------------------------------------------------
        private static AirDevice FindDevice(string deviceId, bool tmpIsAvailable = false)
        {
            try
            {
                // With tmpIsAvailable set, CastDevices is searched first and TempDevices only if
                // that finds nothing. Any exception while searching returns null.
                if (tmpIsAvailable)
                {
                    var r = AirSocket.Shares.CastDevices.Find(aa => aa != null && aa.Equals(deviceId, false));
                    return r == null ? AirSocket.Shares.TempDevices.Find(aa => aa != null && aa.Equals(deviceId, false)) : r;
                }
                else
                {
                    return AirSocket.Shares.CastDevices.Find(aa => aa != null && aa.Equals(deviceId, false));
                }
            }
            catch
            {
                return null;
            }
        }

        private static void OnCloseEvent(string handle, string deviceId, int flag)
        {
            // Only flag 1 with a non-empty device id clears the closing mark set by StopService;
            // any other flag is only logged.
            if (deviceId.IsNotEmpty() && flag == 1)
            {
                var bbbb = FindDevice(deviceId, true);
                if (bbbb != null)
                {
                    bbbb.MirrorObject.IsClosing = false;
                }
            }
            Log.Debug($"[127]> close a = {handle}, b = {deviceId}, c = {flag}");
        }

        /// <summary>
        /// Each arrival builds a new AirDevice in the Connected state, with a fresh RS_Key and the
        /// given handle, filled from the keys of the remoteArgs JSON. The device is not added to
        /// any list here; it only reaches others through ConnectChanged.
        /// </summary>
        private static void OnArriveEvent(string handle, string deviceId, string remoteArgs)
        {
            Log.Write($"[127]> ==========================================");
            Log.Information($"[127]> OnArriveEvent 新的播放设备连接 {handle} => {deviceId}");
            lock (arriveLock)
            {
                var device = new AirDevice(deviceId);

                var info = JsonParser.ParseString(remoteArgs);
                device.CastPlayState = CastPlayStateEnum.Connected;
                device.OS_BuildVersion = info["osver"].ToString();
                device.OS_Name = info["osname"].ToString();
                device.OS_Version = info["version"].ToString();
                device.Name = info["devicename"].ToString();
                device.AppVersion = "0";
                device.Manufacturer = "Apple";
                device.Origin_Model = info["model"].ToString();
                device.Origin_Name = info["devicename"].ToString();
                device.NetOption.IPAddress = info["ip"].ToString();
                device.NetOption.MacAddress = info["mac"].ToString();
                device.NetOption.UseWiFi = true;

                // Any model string containing "Mac" gives Mac_Cast; every other model gives
                // iOS_Cast.
                if (device.Origin_Model.Contains("Mac")) device.DeviceType = AirDeviceType.Mac_Cast;
                else device.DeviceType = AirDeviceType.iOS_Cast;
                device.Status = AirDeviceStatus.Lan;
                device.CastType = CastTypeEnum.AirPlay;
                device.RS_Key = Common.NewGuid();
                device.AirPlayHandle = handle;
                ConnectChanged?.Invoke(null, device);
            }
        }

        /// <summary>
        /// Searches only CastDevices, so a leave for a device that is unknown or only in
        /// TempDevices is ignored without a log entry.
        /// </summary>
        private static void OnLeaveEvent(string handle, string deviceId)
        {
            var device = FindDevice(deviceId);
            if (device == null)
                return;
            device.CastPlayState = CastPlayStateEnum.Disconnected;
            Log.Information($"[127]> OnLeaveEvent 播放设备断开 {handle}=> {deviceId}");
            ConnectChanged?.Invoke(null, device);
        }

        /// <summary>
        /// An unknown device id still gets a new AirDevice, so ConnectChanged can fire for it. Only
        /// codes 4086 and 4081 raise ConnectFailed, -1 adds one extra log line, and every code gets
        /// the final log line.
        /// </summary>
        private static void OnErrorEvent(string handle, string deviceId, int errorCode, string errorMessage)
        {
            var device = FindDevice(deviceId);
            if (device == null)
            {
                device = new AirDevice(deviceId);
            }
            if (errorCode == 4086 || errorCode == 4081)
            {
                device.AirPlayHandle = handle;
                device.CastPlayState = CastPlayStateEnum.ConnectFailed;
                ConnectChanged?.Invoke(null, device);
            }
            else if (errorCode == -1)
            {
                Log.Information($"[127]> OnErrorEvent 其他 => {handle} => {errorMessage}");
            }
            Log.Information($"[127]> OnErrorEvent 播放设备出错 {handle} => {deviceId} => {errorMessage}");
        }

        /// <summary>
        /// A null buffer or an unknown device returns at once; any exception from the handlers is
        /// logged instead of reaching the native caller.
        /// </summary>
        private static void OnAudioData(string handle, string deviceId, IntPtr audioData)
        {
            try
            {
                if (audioData == IntPtr.Zero)
                {
                    return;
                }

                var device = FindDevice(deviceId);
                if (device == null)
                {
                    return;
                }
                RenderAudio?.Invoke(null, device);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "[127]> Exception");
            }

        }

        /// <summary>
        /// Creates the device RGB color space on first use and returns the same instance
        /// afterwards.
        /// </summary>
        private static CGColorSpace ColorSpace
        {
            get
            {
                if (colorSpace == null)
                {
                    colorSpace = CGColorSpace.CreateDeviceRGB();
                }
                return colorSpace;
            }
        }

        /// <summary>
        /// Wraps a 32-bit frame in a CGImage and passes it to the device's mirror object. Zero
        /// sizes, a null pointer or an unknown device drop the frame, and exceptions are logged
        /// rather than returned to the native caller.
        /// </summary>
        private static void OnVideoData(string handle, string deviceId, IntPtr videoData, int width, int height)
        {

            try
            {
                if (videoData == IntPtr.Zero || width == 0 || height == 0)
                {
                    return;
                }

                var device = FindDevice(deviceId, true);
                if (device == null)
                {
                    return;
                }

                // Four bytes per pixel: a 1920x1080 frame gives 1920*1080*4 = 8,294,400 bytes and
                // a row of 7680 bytes.
                var len = (nuint)(width * height * 4);
                var displayBounds = new CGRect(0, 0, width, height);

                var bitsPerComponent = (nint)8;
                var bytesPerRow = (nint)(width * 4);
                // NoneSkipFirst with 32-bit little-endian order reads each pixel as B, G, R and an
                // ignored byte, in memory order.
                var bitmapInfo = (CGBitmapFlags)CGImageAlphaInfo.NoneSkipFirst | CGBitmapFlags.ByteOrder32Little;
                CGImage image = null;
                // Gives the bitmap work its own autorelease pool, which is drained when the block
                // ends.
                using (var pool = new NSAutoreleasePool())
                {
                    using (CGBitmapContext bitmap = new CGBitmapContext(videoData, (nint)width, (nint)height, bitsPerComponent, bytesPerRow, ColorSpace, bitmapInfo))
                    {
                        image = bitmap.ToImage();
                    }
                }

                // The display and output rects both cover the full frame, and the rotation is
                // fixed at Normal because the frame carries no rotation data.
                var bmpData = new AirMirrorScreenshotArgs
                {
                    DisplayRect = displayBounds,
                    OutputRect = displayBounds,
                    IsFirst = device.IsFirstImage,
                    DataLength = (int)len,
                    Rotation = ScreenRotationEnum.Normal,
                    FromStream = true,
                    ScreenRotation = ScreenRotationEnum.Normal,
                    ImageMode = AirFeatureTypeEnum.AirMirror,
                    CurrentConnect = device.MirrorObject.CurrentConnect,
                    ImageSize = displayBounds.Size,
                    DeviceId = deviceId,
                    CGImage = image
                };

                device.MirrorObject.OnScreenshotCallback(bmpData);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "[127]> Exception");
            }
        }
    }
}
