/*
 * Tracks USB-attached phones by calling C functions looked up at runtime in a native library, and
 * checks Android serials against the output of the bundled adb tool. Start runs startUsb once: it
 * lists the current USB devices, waits for adb to confirm the Android ones if any exist, fills the
 * shared device list and then has startMonitor register the native arrival and removal callbacks.
 * findUSBDevice adds new arrivals to the static list and lostUSBDevice removes missing ones, and
 * each change is reported through the static ConnectionChanged action. Android vendor IDs are also
 * appended to ~/.android/adb_usb.ini, and the file's text is cached in _ADBIniContent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using SeldeVia;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
	public class USBDetector:NSObject
	{
		const string cntDllPath = "../Resources/Frameworks/DetectUSBDevices";

		[DllImport(Constants.AppKitLibrary)]
		static extern IntPtr NSHomeDirectory();

		/// <summary>
		/// Static so that the static native callbacks can raise it. Start sets it, and a later
		/// Start call does not replace it.
		/// </summary>
		private static Action<USBDeviceConnectEventArgs> ConnectionChanged;

		delegate bool GetADBDeviceDelegate(JsonObject devices);
	
		/// <summary>
		/// The native monitor gets these delegates as function pointers, and keeping them in fields
		/// keeps them reachable by the garbage collector for as long as the instance lives. The
		/// method group resolves to the IntPtr overload of findUSBDevice.
		/// </summary>
		readonly USBEventHandler _findUSBDeviceCallback = findUSBDevice;

		readonly USBEventHandler _lostUSBDeviceCallback = lostUSBDevice;

		private static USBDetector _instance;
		private static readonly object _locker = new object();

		private static readonly object _lockerForContent = new object();

		private static readonly object _devicesLocker = new object();

		private static string _ADBIniContent = "";

		/// <summary>
		/// Lazy singleton with double-checked locking, so concurrent first calls create only one
		/// instance.
		/// </summary>
		public static USBDetector Share {
			get {
				if (_instance == null) {
					lock (_locker) {
						if (_instance == null)
						{
							_instance = new USBDetector();
						}
					}
				}

				return _instance;
			}
		}

		static string getDevicesFromAdb()
		{
			var adb = ResourcesHelper.GetFile("Script", "adb");

			var command = "";
			command = string.Format ("'{0}' devices",adb);
			return Common.DoTaskAndReturn ("/bin/bash", new string[] {
				"-c", command
			});
		}

		/// <summary>
		/// Runs getprop on the device with this serial through the shell, keeps the five property
		/// lines that grep selects, and rewrites them into JSON. A single quote in the serial
		/// becomes '\'' so that the serial stays inside its single-quoted shell argument. Returns
		/// null when the command or the parse throws.
		/// </summary>
		static JsonObject getDeviceInfo(string sn)
		{
			try
			{
				var adb = ResourcesHelper.GetFile("Script", "adb");
				string command = "";
				string result = "";
				command =string.Format("'{0}' -s '{1}' shell getprop | grep \"ro.product.model\\|ro.product.brand\\|ro.build.version.release\\|ro.build.version.sdk\\|ro.product.manufacturer\"",adb,sn?.Replace("'", "'\\''"));
				result = Common.DoTaskAndReturn ("/bin/bash", new string[] {"-c",command});
				// Example: "[ro.product.brand]: [Foo]\n[ro.product.model]: [Bar]\n" becomes
				// "[ro.product.brand]: [Foo], [ro.product.model]: [Bar]", then
				// ro.product.brand":"Foo","ro.product.model":"Bar after the bracket replacements
				// and trims, and finally {"ro.product.brand":"Foo","ro.product.model":"Bar"}.
				result = result.TrimEnd ("\n".ToCharArray ());
				result = result.Replace("\n",", ");
				result = result.Replace("\r","");
				result = result.Replace("]: [","\":\"");
				result = result.Replace("], [","\",\"");
				result = result.TrimStart('[').TrimEnd(']');
				result = "{\""+result + "\"}";
				return JsonParser.ParseString (result);
			}
			catch (Exception ex)
			{
				Log.Warning(ex,"getDeviceInfo");
			}
			return null;
		}

		const string _getAdbDevicesKey = "getAdbDevices";


		private USBDetector()
		{
		}

		/// <summary>
		/// Polls adb on a ThreadManager thread under the key _getAdbDevicesKey. findAction always
		/// runs at the end, receiving the last result, which may be null or empty if every try
		/// failed or an exception stopped the loop.
		/// </summary>
		static void getAdbDevices(GetADBDeviceDelegate action, Action<JsonObject> findAction,string fromModule)
		{
			Log.Write("getAdbDevices from {0}", fromModule);
			ThreadManager.Shares.Start(_getAdbDevicesKey, () =>
			{
				JsonObject result = null;
				try
				{
					// Up to 10 tries, with a 0.3 second wait before each, so this takes about 3
					// seconds at most. The loop stops early only when action accepts a non-empty
					// result.
					for (int i = 0; i < 10; i++)
					{
						Utility.WaitSeconds(0.3, "getAdbDevicesThd");
						result = getAdbDevices(i);
						if(result !=null && result.Count > 0){
							if (action?.Invoke(result) ?? false) break;
						}
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex,_getAdbDevicesKey);
				}
				finally
				{
					findAction?.Invoke(result);
				}
			});
		}

		/// <summary>
		/// Turns "adb devices" output into a serial-to-state object. It returns null if the header
		/// line is missing or an error occurs, and an empty object when adb lists no devices.
		/// </summary>
		static JsonObject getAdbDevices(int tryCount)
		{
			JsonObject result = null;
			try
			{
				var devices_str = getDevicesFromAdb ();
				Log.Write ("getAdbDevices value {0} at {1}", devices_str,tryCount);
				if (devices_str.ContainsEx ("List of devices attached")) {
					// Example: "List of devices attached\nABC\tdevice\nXYZ\tunauthorized\n\n"
					// first loses the blank line and the header, then becomes
					// ABC":"device","XYZ":"unauthorized, and is wrapped below as
					// {"ABC":"device","XYZ":"unauthorized"}.
					devices_str = devices_str.Replace ("\n\n", "").Replace ("List of devices attached\n","").Replace ("List of devices attached","").Replace ("\n", "\",\"").Replace ("\t", "\":\"");
					if (devices_str.IsNotEmpty ())
						devices_str = "{\"" + devices_str + "\"}";
					result = devices_str.IsNotEmpty () ? JsonParser.ParseString (devices_str) as JsonObject:new JsonObject();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex,_getAdbDevicesKey);
			}
			return result;
		}

		/// <summary>
		/// Opens the native library, calls its getUSBDevices function and parses the returned array
		/// of NSDictionary. Any failure along the way gives an empty list.
		/// </summary>
		static List<AirDevice> getUsbDevices(bool getInfo,JsonObject adbDevices,bool getAllUsbDevices,string fromModule)
		{
			var devs = new List<AirDevice> ();
			try { 
			// The autorelease pool frees Objective-C objects that are autoreleased while the
			// native array is read.
			using (var pool = new NSAutoreleasePool()) {
					var dlHandle = ObjCRuntime.Dlfcn.dlopen(cntDllPath, 0);
					if (dlHandle != IntPtr.Zero) {
						var getUSBDevicesFunctionPointer = ObjCRuntime.Dlfcn.dlsym (dlHandle, "getUSBDevices");
						if (getUSBDevicesFunctionPointer != IntPtr.Zero) {
							var getUSBDevices = Marshal.GetDelegateForFunctionPointer(getUSBDevicesFunctionPointer, typeof(USBHandler)) as USBHandler;
							if (getUSBDevices != null) {
								var res = getUSBDevices.Invoke ();
								if (res != IntPtr.Zero) {
									var usbDevices = NSArray.ArrayFromHandle<NSDictionary> (res);
									devs=parseUsbDevices(usbDevices,getInfo,adbDevices,getAllUsbDevices, fromModule+"->getUsbDevices");
								}
							}

						}
						ObjCRuntime.Dlfcn.dlclose (dlHandle);
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "USBDetector");
			}

			return devs;
		}

		static string iOSType
		{
			get{
				return "0x05ac";
			}
		}

		/// <summary>
		/// Builds AirDevice entries from the native dictionaries. When adbDevices is given, an
		/// Android entry is kept only if adb also lists its serial. If an exception stops the loop,
		/// the devices built so far are still returned.
		/// </summary>
		static List<AirDevice> parseUsbDevices(NSDictionary[] usbDevices,bool getInfo,JsonObject adbDevices,bool getAllUsbDevices,string fromModule)
		{
			var list = new List<AirDevice> ();
			try{
				Log.Debug ("USB Info: {0} from : {1}", usbDevices,fromModule);
				if (usbDevices.Length > 0) {
					for (uint i = 0; i < usbDevices.Length; i++) {
						NSDictionary go = usbDevices [i];
						string vendorId = go.ValueForKey ((NSString)"VendorID").ToString();
						string productId =  go.ValueForKey ((NSString)"ProductID").ToString();
						var serial = go.ContainsKey((NSString)"Serial Number") ? go.ValueForKey ((NSString)"Serial Number").ToString().Replace("\t",""):"";//只匹配Android手机
						var name = go.ValueForKey ((NSString)"Name").ToString ();

						// Entries whose VendorID matches iOSType are skipped unless
						// getAllUsbDevices is set. Entries with no serial or with "Virtual" in the
						// name are always skipped.
						if (getAllUsbDevices || !vendorId.Compare (iOSType)) {
							if (serial.IsNotEmpty () && !name.ContainsEx ("Virtual")) {
								Log.Write ("serialId={0}", serial);
								var device = new AirDevice {
									Status = SeldeVia.AirDeviceStatus.Online,
									AppVersion = "1101",
									CastPlayState = SeldeVia.CastPlayStateEnum.Idle,
									CastType = SeldeVia.CastTypeEnum.UsbCast,
									DeviceID = serial,
									Name = name,
									DeviceType = vendorId.Compare (iOSType) ? SeldeVia.AirDeviceType.iPhone : SeldeVia.AirDeviceType.Android,
									RS_Key = Common.NewGuid ()
								};
								if (device.IsAndroid ()) {
									//写入过滤的设备id黑名单
									writeVidToAdbIni (vendorId);

									// A null adbDevices skips the adb check, and IsAuthorized
									// keeps its default. When the check runs, IsAuthorized is true
									// only when adb reports the state "device" (for example not
									// "unauthorized").
									if (adbDevices != null) {
										if (!adbDevices.ContainsKey (serial)) {
											Log.Write ("adb devices({1}) not exists {0}", serial, adbDevices);
											continue;
										} else
											device.IsAuthorized = adbDevices.GetString (serial).Compare ("device");
									}
									if (getInfo)
										refreshDeviceInfo (device, 10);
								}

								list.Add (device);

							}
						}
					}
				}
			}catch(Exception ex){
				Log.Warning (ex, "USBDetector.catchUSBDevice");
			}

			return list;
		}

		public void RefreshDeviceInfo(AirDevice device)
		{
			refreshDeviceInfo (device, 1);
		}

		/// <summary>
		/// Tries getDeviceInfo up to count times and waits 0.3 seconds after each null result. It
		/// stops at the first result that parses, even if some keys are missing from it.
		/// </summary>
		static void refreshDeviceInfo(AirDevice device,int count)
		{
			for (int i = 0; i < count; i++) {
				var ri=getDeviceInfo (device.DeviceID);
				if (ri != null) {
					// ro.product.model fills both Name and Model.
					if(ri.ContainsKey("ro.product.model"))
						device.Name = ri.GetString ("ro.product.model");
					if (ri.ContainsKey ("ro.build.version.release"))
						device.OS_Version = ri.GetString ("ro.build.version.release");
					if (ri.ContainsKey ("ro.product.model"))
						device.Model = ri.GetString ("ro.product.model");
					if (ri.ContainsKey ("ro.build.version.sdk"))
						device.SDKApiLevel = ri.GetString ("ro.build.version.sdk");
					if (ri.ContainsKey ("ro.product.manufacturer"))
						device.Manufacturer = ri.GetString ("ro.product.manufacturer");
					break;
				} else {
					Utility.WaitSeconds(0.3, "refreshDeviceInfo");
				}

			}
		}


		public void ReadAndroidProduct(string filePath)
		{
		}

		private static void sendUsbInfoToPhone(List<string> serialNumbers)
		{
			NSArray garrovik_array = NSArray.FromStrings (serialNumbers.ToArray ());
			var infos = NSDictionary.FromObjectsAndKeys (new NSObject[]{ (NSString)"PelviRia Inc.", (NSString)"GarroVik Cast", (NSString)"GarroVik Cast Connect", (NSString)"https://www.castvendor.example", (NSString)"123456", (NSString)"1.0" },
				new NSObject[] { (NSString)"manufacturer", (NSString)"model", (NSString)"description", (NSString)"uri", (NSString)"serial", (NSString)"version" });
			
			sendInfoToAndroidPhone (infos, garrovik_array);
		}

		/// <summary>
		/// Cdecl matches the calling convention of the plain C functions exported by the native
		/// library.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void TriggerAndroidIntroductionHandler(IntPtr info,IntPtr array);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void USBCallBackHandler(USBEventHandler findCallBack, USBEventHandler lostCallback);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void USBEventHandler(IntPtr obj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate IntPtr USBHandler();

		/// <summary>
		/// Looks up triggerAndroidIntroduction in the native library and passes it the native
		/// handles of the dictionary and the serial array.
		/// </summary>
		private static void sendInfoToAndroidPhone(NSDictionary infos, NSArray sn)
		{
			var dlHandle = ObjCRuntime.Dlfcn.dlopen(cntDllPath, 0);
			if (dlHandle != IntPtr.Zero) {
				var triggerAndroidIntroductionFunctionPointer = ObjCRuntime.Dlfcn.dlsym (dlHandle, "triggerAndroidIntroduction");
				if (triggerAndroidIntroductionFunctionPointer != IntPtr.Zero) {
					var triggerAndroidIntroduction = Marshal.GetDelegateForFunctionPointer(triggerAndroidIntroductionFunctionPointer, typeof(TriggerAndroidIntroductionHandler)) as TriggerAndroidIntroductionHandler;

					triggerAndroidIntroduction?.Invoke (infos.Handle, sn.Handle);
				}
			
				ObjCRuntime.Dlfcn.dlclose (dlHandle);
			}
		}

		/// <summary>
		/// Only the first call does anything. Later calls return without storing their action.
		/// </summary>
		[STAThread]
		public void Start(Action<USBDeviceConnectEventArgs> action)
		{
			if (_hasStarted)
				return;
			_hasStarted = true;

			ConnectionChanged = action;

			startUsb ();
		}

		private bool _hasStarted;
		public List<AirDevice> Devices
		{
			get
			{
				// Returns a new filtered list, but the devices in it are the same objects as those
				// in the shared list.
				return allUsbDevices.FindAll(aa => aa!=null&&aa.IsAndroid());
			}
		}

		private static List<AirDevice> _allUsbDevices=null;
		/// <summary>
		/// Created on first read. startUsb replaces the whole list later, so other code should read
		/// it through this property and not keep the reference.
		/// </summary>
		private static List<AirDevice> allUsbDevices
		{
			get
			{
				if(_allUsbDevices==null)
					_allUsbDevices=new List<AirDevice>();
				return _allUsbDevices;
			}
		}

		public List<AirDevice> AllUSBDevices
		{
			get
			{
				return allUsbDevices;
			}
		}

		public bool HasStarted { get { return _hasStarted; } }

		/// <summary>
		/// Each read runs a fresh native enumeration with no adb filter and no getprop lookup.
		/// Before Start it returns an empty list.
		/// </summary>
		public List<AirDevice> GetUSBDevices 
		{
			get
			{
				if(_hasStarted)
					return getUsbDevices (false, null,true, "GetUSBDevices");
				else 
					return new List<AirDevice>();
			}
		}

		/// <summary>
		/// Runs on the main thread. It registers the two callbacks with the native startMonitor and
		/// then reports the devices already known.
		/// </summary>
		private void startMonitor(bool refreshDevices)
		{
			BeginInvokeOnMainThread (() => {
				var dlHandle = ObjCRuntime.Dlfcn.dlopen(cntDllPath, 0);
				if (dlHandle != IntPtr.Zero) {
					var USBMonitorFunctionPointer = ObjCRuntime.Dlfcn.dlsym(dlHandle, "startMonitor");
					if (USBMonitorFunctionPointer != IntPtr.Zero) {
						var startMonitor = Marshal.GetDelegateForFunctionPointer(USBMonitorFunctionPointer, typeof(USBCallBackHandler)) as USBCallBackHandler;
						startMonitor?.Invoke (_findUSBDeviceCallback, _lostUSBDeviceCallback);
					}
					ObjCRuntime.Dlfcn.dlclose(dlHandle);
				}
				// Only the first Android device that is at version 5 or above and has no
				// HasUsbPlay value is reported as connected.
				if(allUsbDevices.Count>0)
				{
					var device=allUsbDevices.Find(aa=>aa!=null&&aa.IsAndroid()&&aa.IsAndroidEqualOrGreater5x()&&!aa.HasUsbPlay.HasValue);
					if(device!=null)
					{
						ConnectionChanged?.Invoke(new USBDeviceConnectEventArgs() { Device = device, Connected = true });
					}
				}
				// The refresh uses a copy of the list taken under _devicesLocker, because each
				// device can take up to 10 getprop tries of 0.3 seconds each while the callbacks
				// change the list.
				if (refreshDevices)
				{
					ThreadManager.Shares.Start("refreshDeviceInfos", () =>
					{
						AirDevice[] snapshot;
						lock (_devicesLocker)
							snapshot = allUsbDevices.ToArray();
						foreach (var item in snapshot)
						{
							if (item.IsAndroid())
							{
								refreshDeviceInfo(item, 10);
							}
						}
						ConnectionChanged?.Invoke(new USBDeviceConnectEventArgs() { IsRefresh = true });
					});
				}
			});
		}

		/// <summary>
		/// True when every device with a serial and a VendorID other than iOSType appears in
		/// adbDevices. With no such device, 0 &gt;= 0 also gives true. Any exception gives false,
		/// which makes getAdbDevices keep polling.
		/// </summary>
		private static bool matchDevices(NSDictionary[] usbDevices,JsonObject adbDevices)
		{
			try
			{
				int matches = 0;
				int count = 0;
				foreach (var go in usbDevices)
				{
					var vendorId = go.ValueForKey((NSString)"VendorID").ToString();
					var serial = go.ContainsKey((NSString)"Serial Number") ? go.ValueForKey((NSString)"Serial Number").ToString().Replace("\t", ""):"";//只匹配Android手机
					if (serial.IsNotEmpty()&&!vendorId.Compare(iOSType))
					{
						count++;
						if(adbDevices.ContainsKey(serial)) matches++;
					}
				}
				return matches >= count;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "USBDetector.matchDevices");
			}
			return false;
		}

		/// <summary>
		/// True unless some device has a serial and a VendorID other than iOSType. An empty array,
		/// or one whose devices lack serials, also gives true.
		/// </summary>
		private static bool isOnlyiOSDevices(NSDictionary[] usbDevices)
		{
			bool onlyOne=true;
			for (uint i = 0; i < usbDevices.Length; i++)
			{
				NSDictionary go = usbDevices[i];
				string vendorId = go.ValueForKey((NSString)"VendorID").ToString();
				var serial = go.ContainsKey((NSString)"Serial Number") ? go.ValueForKey((NSString)"Serial Number").ToString().Replace("\t", "") : "";//只匹配Android手机
				if (serial.IsNotEmpty() && !vendorId.Compare(iOSType))
				{
					onlyOne = false;
					break;
				}
			}
			return onlyOne;
		}

		/// <summary>
		/// Takes the first device inventory. If no Android candidate is present, it parses at once
		/// without consulting adb and starts monitoring without a refresh.
		/// </summary>
		private void startUsb()
		{
			try
			{
				using (var pool = new NSAutoreleasePool())
				{
					var dlHandle = ObjCRuntime.Dlfcn.dlopen(cntDllPath, 0);
					if (dlHandle != IntPtr.Zero)
					{
						var getUSBDevicesFunctionPointer = ObjCRuntime.Dlfcn.dlsym(dlHandle, "getUSBDevices");
						if (getUSBDevicesFunctionPointer != IntPtr.Zero)
						{
							var getUSBDevices = Marshal.GetDelegateForFunctionPointer(getUSBDevicesFunctionPointer, typeof(USBHandler)) as USBHandler;
							if (getUSBDevices != null)
							{
								var res = getUSBDevices.Invoke();
								if (res != IntPtr.Zero)
								{
									var usbDevices = NSArray.ArrayFromHandle<NSDictionary>(res);
									if (isOnlyiOSDevices(usbDevices))
									{
										_allUsbDevices = parseUsbDevices(usbDevices, false, null, true, "USBDetector.startUsb");
										startMonitor(false);
									}
									else
									{
										// Otherwise it waits until adb lists every candidate
										// serial, or the tries run out. It then re-parses with the
										// adb filter and raises a refresh event, and
										// startMonitor(true) is passed to ThreadManager as the
										// second action.
										getAdbDevices(adbDevices => 
											matchDevices(usbDevices,adbDevices),//判断adb devices返回值是否匹配上当前符合条件的usb连接方式
											adbDevices=>
										{
											ThreadManager.Shares.Start("afterStartUsb",()=>
											{
												_allUsbDevices = parseUsbDevices(usbDevices, false, adbDevices, true, "USBDetector");
												ConnectionChanged?.Invoke(new USBDeviceConnectEventArgs() { IsRefresh = true });
											},()=>
											{
												startMonitor(true);
											});
										}, "USBDetector.Start");
									}
								}
							}

						}
						ObjCRuntime.Dlfcn.dlclose(dlHandle);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "USBDetector");
			}
		}

		/// <summary>
		/// Handles an arrival on a worker thread and fetches getprop details for each parsed
		/// device. New devices go into the shared list, and only Android ones raise
		/// ConnectionChanged.
		/// </summary>
		private static void findUSBDevice(NSDictionary[] usbDevices, JsonObject adbDevices)
		{
			try
			{
				ThreadManager.Shares.Start("findUsbDeviceThread", () =>
				{
					var devices = parseUsbDevices(usbDevices, true, adbDevices, true, "findUSBDevice");
					foreach (var item in devices)
					{
						bool added;
						lock (_devicesLocker)
						{
							// The existence check and the insert happen under one lock, so two
							// arrival threads cannot both add the same device.
							added = !allUsbDevices.Exists(aa => aa != null && aa.Equals(item, false));
							if (added)
								addDevice(item);
						}
						if (added)
						{
							if (item.IsAndroid())
							{
								ConnectionChanged?.Invoke(new USBDeviceConnectEventArgs() { Connected = true, Device = item });
							}
						}
					}
				});
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "findUSBDevice2");
			}
		}

		/// <summary>
		/// New devices go to the front of the list, so the newest comes first. The callers hold
		/// _devicesLocker.
		/// </summary>
		private static void addDevice(AirDevice device)
		{
			try
			{
				if (allUsbDevices.Count > 0)
					allUsbDevices.Insert(0, device);
				else
					allUsbDevices.Add(device);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "USBDetector.addDevice");
			}
		}

		/// <summary>
		/// Removes every entry whose Equals matches the lost device's DeviceID.
		/// </summary>
		private static void removeDevice(AirDevice device)
		{
			try
			{
				lock (_devicesLocker)
					allUsbDevices.RemoveAll(aa => aa.Equals(device.DeviceID, false));
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "USBDetector.removeDevice");
			}
		}

		/// <summary>
		/// Native arrival callback. It reads the device array from the handle and follows the same
		/// adb branch as startUsb before adding the devices.
		/// </summary>
		private static void findUSBDevice(IntPtr handle)
		{
			Log.Debug("findUSBDevice");
			if (handle != IntPtr.Zero)
			{
				try
				{
					var usbDevices = NSArray.ArrayFromHandle<NSDictionary>(handle);
					if (isOnlyiOSDevices(usbDevices))
					{
						findUSBDevice(usbDevices, null);
					}
					else
					{
						getAdbDevices(adbDevices => matchDevices(usbDevices, adbDevices),
							adbDevices => findUSBDevice(usbDevices, adbDevices),
							"USBDetector.findUSBDevice");
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "findUSBDevice1");
				}
			}
		}

		/// <summary>
		/// Native removal callback. The handle is not read; the current devices are listed again
		/// and compared with the stored list instead.
		/// </summary>
		private static void lostUSBDevice(IntPtr handle)
		{
			Log.Debug("lostUSBDevice");
			try
			{
				var newDevices = getUsbDevices(false, null, true, "lostUSBDevice");
				// A stored device counts as lost when no freshly listed device equals its
				// DeviceID. For example, if the list holds A and B and the new scan finds only A,
				// then B is removed and reported as disconnected.
				var lostDevices = allUsbDevices.FindAll(aa => aa != null && !newDevices.Exists(bb => bb != null && bb.Equals(aa.DeviceID, false))).ToArray();
				if (lostDevices != null && lostDevices.Length > 0)
				{
					foreach (var device in lostDevices)
					{
						removeDevice(device);
						ConnectionChanged?.Invoke(new USBDeviceConnectEventArgs() { Connected = false, Device = device });
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "lostUSBDevice");
			}
		}

		/// <summary>
		/// Reads ~/.android/adb_usb.ini on first use and creates the .android folder if needed.
		/// While the cache is empty, for example because the file is missing, each read checks the
		/// file again. Setting the property changes only the cache.
		/// </summary>
		public static string ADBIniContent
		{
			get
			{
				if (_ADBIniContent.IsEmpty())
				{
					var adbFolder = System.IO.Path.Combine(NSString.FromHandle(NSHomeDirectory()), ".android");
					var adbIniFile = System.IO.Path.Combine(adbFolder, "adb_usb.ini");
					Folder.CreateFolder(adbFolder);
					if (System.IO.File.Exists(adbIniFile))
					{
						_ADBIniContent = System.IO.File.ReadAllText(adbIniFile);
					}
				}
				return _ADBIniContent;
			}
			set
			{
				_ADBIniContent = value;
			}
		}

		public bool WriteVidToAdbIni(string vid)
		{
			return writeVidToAdbIni(vid);
		}

		/// <summary>
		/// Appends the vendor ID as a line in adb_usb.ini unless it matches iOSType or the cached
		/// text already contains it. Returns true only once the bytes are written.
		/// </summary>
		static bool writeVidToAdbIni(string vid)
		{
			bool isWrite = false;
			try{
				if (!vid.Compare(iOSType) && !ADBIniContent.ContainsEx(vid))
				{
					var adbIniFile = System.IO.Path.Combine(System.IO.Path.Combine(NSString.FromHandle(NSHomeDirectory()),".android"),"adb_usb.ini");
					var toWrite = vid + "\n";
					// The cache is updated before the file write, so if the write fails, the ID is
					// still treated as present for the rest of the process.
					ADBIniContent += toWrite;
					using (var stream = new System.IO.FileStream(adbIniFile,System.IO.FileMode.Append))
					{
						var buffer = System.Text.Encoding.UTF8.GetBytes (toWrite);
						stream.Write (buffer, 0, buffer.Length);
						stream.Close ();
						isWrite = true;
					}
				}
			}catch(Exception ex){Log.Warning (ex, "WriteToADBIni");}
			return isWrite;
		}

		/// <summary>
		/// Appends every vendor ID that is new and differs from iOSType to adb_usb.ini through one
		/// stream.
		/// </summary>
		private void catchUSBDevice(NSDictionary[] usbDevices)
		{
			try{
				if (usbDevices.Length > 0) {
					var adbIniFile = System.IO.Path.Combine(System.IO.Path.Combine(NSString.FromHandle(NSHomeDirectory()),".android"),"adb_usb.ini");
					var content=ADBIniContent;
					bool isFound=false;
					using (var stream = new System.IO.FileStream(adbIniFile,System.IO.FileMode.Append)) {
						for (uint i = 0; i < usbDevices.Length; i++) {
							var vid = usbDevices [i].ValueForKey ((NSString)"VendorID").ToString ();
							if (!vid.Compare (iOSType)&&!content.ContainsEx(vid)) {
								var toWrite = vid + "\n";
								content += toWrite;
								var buffer = System.Text.Encoding.UTF8.GetBytes (toWrite);
								stream.Write (buffer, 0, buffer.Length);
								isFound = true;
							}
						}
					}
					// After a write, it updates the cache and restarts the adb server through bash
					// with a one-second pause between kill-server and start-server.
					if (isFound) {
						ADBIniContent = content;
						var adb = ResourcesHelper.GetFile ("Script", "adb");
						var command = string.Format ("'{0}' kill-server;sleep 1;'{0}' start-server;",adb);
						AirHelper.DoTask ("/bin/bash", new string[] {
							"-c",
							command
						});
					}
				}
			}catch(Exception ex){
				Log.Warning (ex, "USBDetector.catchUSBDevice");
			}
		}
	}
}
