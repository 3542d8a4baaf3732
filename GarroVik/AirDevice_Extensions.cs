using System;
using System.Net;
using System.Net.Sockets;
using DeviceType = SeldeVia.AirDeviceType;
using System.Net.NetworkInformation;
using System.Threading;
using AppKit;
using SeldeVia;
namespace GarroVik
{
	/// <summary>
	/// Device-type and reachability helpers. The type checks return false for a null device.
	/// </summary>
	public static class AirDevice_Extensions
	{
		/// <summary>
		/// 是否是Android手机
		/// </summary>
		/// <returns>The android.</returns>
		/// <param name="device">Device.</param>
		public static Boolean IsAndroid(this AirDeviceBase device)
		{
			return device != null ? device.DeviceType == DeviceType.Android : false;
		}

		/// <summary>
		/// An Android phone the control feature works with: Android 7 or later (version number 700),
		/// or any Android phone over USB, as the control check requires.
		/// </summary>
		public static Boolean IsAndroidSupportControlModels(this AirDeviceBase device)
		{
			return device.IsAndroid() && (device.IsUsbPlay || device.VersionNumber >= 700);
		}

		/// <summary>
		/// 是否是Android手机投影中的从设备
		/// </summary>
		/// <returns>The android cast play.</returns>
		/// <param name="device">Device.</param>
		public static Boolean IsAndroidCastPlay(this AirDeviceBase device)
		{
			return device != null && device.DeviceType == DeviceType.Android && device.CastType == CastTypeEnum.CAST_TYPE_NORMAL_LAN;
		}

		/// <summary>
		/// 是否是iOS设备(62):
		/// </summary>
		/// <returns><c>true</c>, if i OS was ised, <c>false</c> otherwise.</returns>
		/// <param name="device">Device.</param>
		public static Boolean IsiOS(this AirDeviceBase device)
		{
			return device != null ? device.DeviceType == DeviceType.iOS : false;
		}

		/// <summary>
		/// IOs设备操作系统版本
		/// </summary>
		/// <returns><c>true</c>, if i O s16 was ised, <c>false</c> otherwise.</returns>
		/// <param name="device">Device.</param>
		public static Boolean IsiOS16(this AirDeviceBase device)
		{
			// Only the version number is checked, not the device type.
			return device != null ? device.VersionNumber >= 1600 : false;
		}

		/// <summary>
		/// 判断是否是iOS投影中的从设备(投:62)
		/// </summary>
		/// <returns>The i os cast play.</returns>
		/// <param name="device">Device.</param>
		public static Boolean IsiOSCastPlay(this AirDeviceBase device)
		{
			return device == null ? false : device.DeviceType == DeviceType.iOS && device.CastType == CastTypeEnum.CAST_TYPE_NORMAL_LAN;
		}

		/// <summary>
		/// 是否是PC或者Mac投影中的从设备
		/// </summary>
		/// <returns>The pc mac cast play.</returns>
		/// <param name="device">Device.</param>
		public static Boolean IsPC(this AirDeviceBase device)
		{
			return device != null && (device.DeviceType == DeviceType.Windows || device.DeviceType == DeviceType.MacOS);
		}
		/// <summary>
		/// Neither IsLAN nor IsWAN checks for null, so the device must be non-null.
		/// </summary>
		public static Boolean IsLAN(this AirDeviceBase device)
		{
			return (device.Status == AirDeviceStatus.Status_LAN);
		}
		public static Boolean IsWAN(this AirDeviceBase device)
		{
			return device.Status == AirDeviceStatus.Status_WAN;
		}
		/// <summary>
		/// 网络联通性判断
		/// </summary>
		private static bool CheckNetworkBySocket(AirDevice dev)
		{
      
          bool result = false;
            Socket serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {


                ManualResetEvent waitEvent = new ManualResetEvent(false);

                serverSocket.BeginConnect(dev.NetOption.IPAddress, dev.NetOption.Port, (ar =>
                {
                    //这里是异步回调
                    waitEvent.Set();
                }), null);
                waitEvent.WaitOne(5000);
                result = serverSocket != null && serverSocket.Connected;
                Log.Information($"CheckNetwork->IPAddress:{dev.NetOption.IPAddress},Port:{dev.NetOption.Port},Result:{result}");
             
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.ParseDevice.CreateSocket");
             
            }finally {
                if (serverSocket != null)
                    serverSocket.Close();
            }
      
            return result;
		}

		public static Boolean CheckNetwork(this AirDevice dev,string fromModule)
		{
			bool result = false;
			if (dev.NetOption.IPAddress.Compare("0.0.0.0"))
				return result;
			try
			{
				Ping pingSender = new Ping();
				PingReply reply = pingSender.Send(dev.NetOption.IPAddress,5);

				if (reply.Status == IPStatus.Success)
				{
					result = true;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "CheckNetwork");
			}

			Log.Information($"CheckNetwork->IPAddress:{dev.NetOption.IPAddress},Port:{dev.NetOption.Port},Result:{result},fromModule:{fromModule}");
			return result;
		}
		public static Boolean CheckArpNetwork(this AirDevice dev)
		{
			IPAddress ipAddress;
			// Only an address that parses as an IP is placed into the shell command. A non-empty
			// result counts as reachable.
			if (!IPAddress.TryParse(dev.NetOption.IPAddress, out ipAddress))
				return false;
			var cmdLine = string.Format("arp -a | grep '({0})'", ipAddress);
			var str = AirHelper.DoTaskAndReturn ("/bin/bash", new string[2] { "-c", cmdLine });
			return str.IsNotEmpty();
		}

		/// <summary>
		/// 判断是否是EG Android投屏端 v1030
		/// </summary>
		/// <returns><c>true</c>, if eGA ir drop d at2030 was ised, <c>false</c> otherwise.</returns>
		/// <param name="dev">Dev.</param>
		public static bool IsEGGarroVikCast1030(this AirDevice dev)
		{
			bool result = false;
			int cVersion;
			// A null device or a non-numeric AppVersion gives false.
			if (dev != null && int.TryParse(dev.AppVersion, out cVersion))
			{
				result = cVersion >= 1030;
			}
			return result;
		}
    

		/// <summary>
		/// 是否是4.3以下
		/// </summary>
		/// <returns><c>true</c>, if android4x3 less was ised, <c>false</c> otherwise.</returns>
		/// <param name="dev">Dev.</param>
		public static bool IsAndroid4x3Less(this AirDevice dev)
		{
			int sdk;
			// A failed parse leaves 0, so an unparsable level counts as below 18.
			int.TryParse(dev.SDKApiLevel, out sdk);
			return sdk < 18;
		}



		/// <summary>
		/// 是否是Android5.0版本及以上版本
		/// </summary>
		/// <returns><c>true</c>, if android equal or greater5x was ised, <c>false</c> otherwise.</returns>
		/// <param name="dev">Dev.</param>
		public static bool IsAndroidEqualOrGreater5x(this AirDevice dev)
		{
			int sdk;
			// A failed parse leaves 0, so an unparsable level is never 21 or above.
			int.TryParse(dev.SDKApiLevel, out sdk);
			return sdk >= 21;
		}
	}
}
