/*
 * Extension methods classify a cast device from its DeviceType, CastType, Status, VersionNumber
 * and its app and SDK version strings, and probe whether its IP address answers. Most type checks
 * use null-conditional access, so a null device gives false, but IsLAN, IsWAN and both SDK-level
 * checks read the device directly and so need a non-null device. The public CheckNetwork sends one
 * ICMP ping and, only when asked, falls back to CheckArpNetwork, which runs arp through bash and
 * counts non-empty output as reachable. The private CheckNetwork overload instead tries a TCP
 * connect to the device's port and waits up to 5000 ms.
 */
using SeldeVia;
using Function.Common;
using Function.Localize;
using Function.Sdk.Mac;
using Serilog;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace GarroVik
{
    /// <summary>
    /// 用于判断投屏类型的二次封装数据
    /// </summary>
    public static class AirDevice_Extensions
    {
        /// <summary>
        /// 是否为Android安卓设备
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool IsAndroid(this AirDeviceBase device)
        {
            // A null device makes the left side null, which never equals an enum value, so the
            // result is false.
            return device?.DeviceType == AirDeviceType.Android_Cast;
        }

        /// <summary>
        /// 是否为Android安卓设备
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool IsAndroidCastPlay(this AirDeviceBase device)
        {
            // Both the device type and the cast mode must match; an Android device in any other
            // cast mode gives false.
            return device?.DeviceType == AirDeviceType.Android_Cast && device?.CastType == CastTypeEnum.CastPlay;
        }

        /// <summary>
        /// 是否为iOS苹果设备
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool IsiOS(this AirDeviceBase device)
        {
            return device?.DeviceType == AirDeviceType.iOS_Cast;
        }

        public static bool IsiOS16(this AirDeviceBase device)
        {
            // Only VersionNumber is checked, not DeviceType, so any non-null device with 1600 or
            // more passes: 1600 gives true, 1599 gives false.
            if (device != null) return device.VersionNumber >= 1600;
            return false;
        }

        /// <summary>
        /// 是否为苹果设备（镜像播放模式）
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool IsiOSCastPlay(this AirDeviceBase device)
        {
            return device?.DeviceType == AirDeviceType.iOS_Cast && device?.CastType == CastTypeEnum.CastPlay;
        }

        /// <summary>
        /// 是否为电脑
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool IsPC(this AirDeviceBase device, bool includeWebCast = true)
        {
            // includeWebCast defaults to true, so a plain IsPC() also accepts Web_Cast; passing
            // false limits the match to Win_Cast and Mac_Cast.
            if (includeWebCast)
            {
                return (device?.DeviceType == AirDeviceType.Win_Cast || device?.DeviceType == AirDeviceType.Mac_Cast || device?.DeviceType == AirDeviceType.Web_Cast);
            }
            return (device?.DeviceType == AirDeviceType.Win_Cast || device?.DeviceType == AirDeviceType.Mac_Cast);
        }

        /// <summary>
        /// 是否为Web端
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool IsWeb(this AirDeviceBase device)
        {
            return device?.DeviceType == AirDeviceType.Web_Cast;
        }

        /// <summary>
        /// 是否为LAN设备（也就是非WAN设备）
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool IsLAN(this AirDeviceBase device)
        {
            // There is no null-conditional here, so calling this on a null device throws
            // NullReferenceException.
            return device.Status == AirDeviceStatus.Lan;
        }

        /// <summary>
        /// 是否为WAN设备
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool IsWAN(this AirDeviceBase device)
        {
            return device.Status == AirDeviceStatus.Wan;
        }
        /// <summary>
        /// 尝试使用Socket检查网络连接.每次5000ms的时间
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private static bool CheckNetwork(AirDevice a)
        {
            bool ok = false;

            // The socket is created outside the try so that the finally block can close it on
            // every path.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                // The connect callback sets this event when the attempt completes, whether it
                // succeeded or failed; WaitOne then returns early, and otherwise it gives up after
                // 5000 ms.
                ManualResetEvent waitEvent = new ManualResetEvent(initialState: false);
                //信号关闭，非终止状态，线程等待（等待5000毫秒，如果在规定时间内，没有调用线程的Set方法，将阻止线程继续往下执行；此时，如果在这个限定的时间内，调用了Set方法，则wait // One（5000）也将返回）

                socket.BeginConnect(a.NetOption.IPAddress, a.NetOption.Port, delegate
                {
                    waitEvent.Set();//set接收通知，有信号通知，使该线程进入激活状态（该线程已获得信号）；并将制定次数之前关闭的线程打开。
                }, null);

                waitEvent.WaitOne(5000);

                // If the wait timed out or the connect failed, Connected is false; closing the
                // socket in finally ends any connect still pending.
                ok = socket != null && socket.Connected;
                Log.Information("Check Network , ip: {ip} , port:{port} , ok:{ok}", a.NetOption.IPAddress, a.NetOption.Port, ok);
            }
            catch (System.Exception e)
            {
                Log.Warning(e, "CheckNetworkErr");

            }
            finally
            {
                if (socket != null)
                {
                    socket.Close();//关闭等有阻塞的操作
                }
            }

            return ok;
        }
        /// <summary>
        /// 尝试Ping设备，如果Ping失败使用（useArpPing）指示使用 CheckArpNetwork，用于判断设备网络是否可连接
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="fromModule"></param>
        /// <param name="useArpPing"></param>
        /// <returns></returns>
        public static bool CheckNetwork(this AirDevice dev, string fromModule, bool useArpPing = false)
        {
            bool ok = false;

            if (dev.NetOption.IPAddress.Compare("127.0.0.1"))
            {
                return ok;
            }

            try
            {
                // The second argument is a 5 ms timeout. A failed status leaves ok false, and
                // exceptions such as a bad host string are logged rather than thrown.
                PingReply reply = new Ping().Send(dev.NetOption.IPAddress, 5);
                if (reply.Status == IPStatus.Success)
                {
                    ok = true;
                }
            }
            catch (System.Exception e)
            {
                Log.Warning(e, "CheckNetworkErr");
            }
            // The ARP fallback runs only when the ping failed and useArpPing is true, so by
            // default a failed ping alone decides the result.
            if (!ok & useArpPing) ok = dev.CheckArpNetwork();
            Log.Information("Check Network OK: {ok}, by ip: {ip} , port:{port}, from module:{fromModule}", dev.NetOption.IPAddress, dev.NetOption.Port, ok, fromModule);
            return ok;
        }

        /// <summary>
        /// Arp Ping
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public static bool CheckArpNetwork(this AirDevice dev)
        {
            // Only a string that parses as an IP address is placed into the shell command;
            // anything else returns false without running arp.
            if (!IPAddress.TryParse(dev.NetOption.IPAddress, out _))
            {
                return false;
            }

            string _cmd = string.Format("/usr/sbin/arp -n {0}", dev.NetOption.IPAddress);

            // Any non-empty output from the helper counts as reachable, and empty output counts as
            // unreachable.
            return LocalizationExtensions.IsNotEmpty(AirHelper.DoTaskAndReturn("/bin/bash", "-c", _cmd));
        }

        /// <summary>
        /// EGAC 安卓客户端 1.0.30 或更高
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public static bool IsEGGarroVikCast1030(this AirDevice dev)
        {
            bool ret = false;
            int appVersion = 0;

            // AppVersion must be a plain integer: "1030" gives true and "1029" gives false, while
            // "1.0.30", a null string or a null device all give false.
            if (dev != null && int.TryParse(dev.AppVersion, out appVersion))
            {
                ret = appVersion >= 1030;
            }

            return ret;
        }


        /// <summary>
        /// pro550以下的机型android 4.3及以下的直接走老版本的投屏模式
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public static bool IsAndroid4x3Less(this AirDevice dev)
        {
            int sdkInt;
            // If parsing fails, sdkInt becomes 0, so a missing or non-numeric level counts as
            // below 18 and returns true: "17" gives true and "18" gives false.
            int.TryParse(dev.SDKApiLevel, out sdkInt);
            return !(sdkInt >= 18);
        }

        /// <summary>
        /// Android5.0及以上
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public static bool IsAndroidEqualOrGreater5x(this AirDevice dev)
        {
            int sdkInt = 0;
            // An unparsable level becomes 0 and returns false; "21" or higher returns true.
            int.TryParse(dev.SDKApiLevel, out sdkInt);
            return sdkInt >= 21;
        }
    }
}
