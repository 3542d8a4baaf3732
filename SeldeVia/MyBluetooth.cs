using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json.Linq;
using Serilog;

namespace SeldeVia
{
    public enum BthAdapterResult
    {
        Success,
        /// <summary>
        /// The phone is known by name but its link does not come up.
        /// </summary>
        AutoPaired,
        /// <summary>
        /// The phone picked from the device menu is known but its link does not come up.
        /// </summary>
        ManualPair,
        /// <summary>
        /// Another scan is still running.
        /// </summary>
        Scanning,
        NotFound
    }

    /// <summary>
    /// Why Bluetooth control of a phone did not start.
    /// </summary>
    public enum DisconnectReason
    {
        None,
        ScanFail_NeedPair,
        ScanFail_HasPaired,
        ScanFail_Scanning,
        ScanFail_NotFound
    }

    /// <summary>
    /// The Mac as a Bluetooth keyboard and mouse for the phones that pair with it, over
    /// libDIHConfig: publishes the input service, keeps the list of phones and reports their
    /// connects and disconnects through ConnectChanged.
    /// </summary>
    public class MyBluetooth
    {
        /// <summary>
        /// How long a scan waits for the phone to show up in the client list.
        /// </summary>
        private const int ScanSeconds = 10;

        private static readonly object syncRoot = new object();

        private static bool isStarted;

        private static Dictionary<string, BluetoothDevice> devices;

        /// <summary>
        /// Held in fields so the delegates handed to native code are never collected.
        /// </summary>
        private static DIH_PrintCallback_Delegate printCallback;

        private static DIH_ConnectChangedCallback_Delegate connectChangedCallback;

        private static MyBluetooth shares;

        private readonly object scanLock = new object();

        private bool isScanning;

        public static event EventHandler<BluetoothConnectEventArgs> ConnectChanged;

        public static MyBluetooth Shares
        {
            get
            {
                lock (syncRoot)
                {
                    if (shares == null)
                    {
                        shares = new MyBluetooth();
                    }
                    return shares;
                }
            }
        }

        /// <summary>
        /// The phones known to the service, keyed by client id; null while the service is not
        /// running.
        /// </summary>
        public static Dictionary<string, BluetoothDevice> Devices
        {
            get
            {
                return devices;
            }
        }

        /// <summary>
        /// 0 when the service runs (or already ran); -1 when Bluetooth is off, the Mac cannot act
        /// as a peripheral, publishing fails or the library is missing.
        /// </summary>
        public static int StartService()
        {
            lock (syncRoot)
            {
                if (isStarted)
                {
                    return 0;
                }
                try
                {
                    DllHelper.DIH_Initialize();
                    printCallback = onPrint;
                    connectChangedCallback = onStatusChanged;
                    DllHelper.DIH_PrintCallback(printCallback, IntPtr.Zero);
                    DllHelper.DIH_StatusChangedCallback(connectChangedCallback, IntPtr.Zero);
                    if (!DllHelper.DIH_IsOpenBluetooth())
                    {
                        Log.Information("MyBluetooth.StartService: Bluetooth is off");
                        return -1;
                    }
                    if (!DllHelper.DIH_CheckPeripheralRoleSupport())
                    {
                        Log.Information("MyBluetooth.StartService: peripheral role not supported");
                        return -1;
                    }
                    if (!DllHelper.DIH_PublishService())
                    {
                        Log.Information("MyBluetooth.StartService: publishing the service failed");
                        return -1;
                    }
                    devices = new Dictionary<string, BluetoothDevice>();
                    isStarted = true;
                    Log.Information("MyBluetooth.StartService: {0}", DllHelper.DIH_GetBluetoothName());
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "MyBluetooth.StartService");
                    return -1;
                }
            }
            refreshDevices();
            return 0;
        }

        public static void StopService()
        {
            lock (syncRoot)
            {
                if (!isStarted)
                {
                    return;
                }
                try
                {
                    foreach (var device in devices.Values)
                    {
                        if (device.IsConnected)
                        {
                            device.DisConnect();
                        }
                    }
                    DllHelper.DIH_UnpublishService();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "MyBluetooth.StopService");
                }
                isStarted = false;
                devices = null;
            }
        }

        /// <summary>
        /// The known phone with this name (case ignored), or null.
        /// </summary>
        public static BluetoothDevice GetBluetoothDevice(string deviceName)
        {
            refreshDevices();
            return findDevice(deviceName, null);
        }

        public static void OnConnectChanged(BluetoothDevice device, BluetoothConnectEventArgs e)
        {
            try
            {
                ConnectChanged?.Invoke(device, e);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MyBluetooth.OnConnectChanged");
            }
        }

        /// <summary>
        /// Looks for the phone by address when one is given (a pick from the device menu), else by
        /// name, for up to ScanSeconds. With connect set, a phone found is connected and
        /// ConnectChanged is raised.
        /// </summary>
        public BthAdapterResult Scan(bool connect, string deviceName, string address)
        {
            lock (scanLock)
            {
                if (isScanning)
                {
                    return BthAdapterResult.Scanning;
                }
                isScanning = true;
            }
            try
            {
                if (StartService() != 0)
                {
                    return BthAdapterResult.NotFound;
                }
                DateTime deadline = DateTime.Now.AddSeconds(ScanSeconds);
                do
                {
                    refreshDevices();
                    BluetoothDevice device = findDevice(deviceName, address);
                    if (device != null)
                    {
                        if (!connect)
                        {
                            return BthAdapterResult.Success;
                        }
                        if (device.IsConnected || device.Connect())
                        {
                            OnConnectChanged(device, new BluetoothConnectEventArgs() { Connected = true, EventSource = "Scan" });
                            return BthAdapterResult.Success;
                        }
                        return string.IsNullOrEmpty(address) ? BthAdapterResult.AutoPaired : BthAdapterResult.ManualPair;
                    }
                    Thread.Sleep(500);
                }
                while (DateTime.Now < deadline);
                return BthAdapterResult.NotFound;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MyBluetooth.Scan");
                return BthAdapterResult.NotFound;
            }
            finally
            {
                isScanning = false;
            }
        }

        private static BluetoothDevice findDevice(string deviceName, string address)
        {
            var list = devices;
            if (list == null)
            {
                return null;
            }
            lock (list)
            {
                foreach (var device in list.Values)
                {
                    if (!string.IsNullOrEmpty(address))
                    {
                        if (string.Equals(device.MacAddress, address, StringComparison.OrdinalIgnoreCase))
                        {
                            return device;
                        }
                    }
                    else if (!string.IsNullOrEmpty(deviceName) && string.Equals(device.DeviceName, deviceName, StringComparison.OrdinalIgnoreCase))
                    {
                        return device;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the library's client list: a UTF-8 JSON array of {"id", "name", "address"}.
        /// Known phones keep their object, so references held elsewhere stay valid.
        /// </summary>
        private static void refreshDevices()
        {
            var list = devices;
            if (list == null)
            {
                return;
            }
            try
            {
                IntPtr clients = DllHelper.DIH_ListBluetoothClients();
                if (clients == IntPtr.Zero)
                {
                    return;
                }
                string json = Marshal.PtrToStringUTF8(clients);
                Marshal.FreeHGlobal(clients);
                if (string.IsNullOrEmpty(json))
                {
                    return;
                }
                foreach (JToken item in JArray.Parse(json))
                {
                    string id = (string)item["id"];
                    if (string.IsNullOrEmpty(id))
                    {
                        continue;
                    }
                    BluetoothDevice device;
                    lock (list)
                    {
                        if (!list.TryGetValue(id, out device))
                        {
                            device = new BluetoothDevice(id);
                            list[id] = device;
                        }
                    }
                    device.DeviceName = (string)item["name"] ?? device.DeviceName;
                    device.MacAddress = (string)item["address"] ?? device.MacAddress;
                    device.IsConnected = DllHelper.DIH_IsConnected(id);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MyBluetooth.refreshDevices");
            }
        }

        private static void onPrint(IntPtr hObject, string message)
        {
            Log.Information("DIH: {0}", message);
        }

        private static void onStatusChanged(IntPtr hObject, string clientId, bool connected)
        {
            try
            {
                var list = devices;
                if (list == null || string.IsNullOrEmpty(clientId))
                {
                    return;
                }
                BluetoothDevice device;
                lock (list)
                {
                    list.TryGetValue(clientId, out device);
                }
                if (device == null)
                {
                    refreshDevices();
                    lock (list)
                    {
                        list.TryGetValue(clientId, out device);
                    }
                }
                if (device == null)
                {
                    return;
                }
                device.IsConnected = connected;
                OnConnectChanged(device, new BluetoothConnectEventArgs() { Connected = connected, EventSource = "DIH_StatusChanged" });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MyBluetooth.onStatusChanged");
            }
        }
    }
}
