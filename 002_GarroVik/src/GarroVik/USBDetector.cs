/*
 * Tracks USB devices plugged into the Mac and reports Android phones among them to one registered
 * callback, using adb to confirm authorization and read phone properties. Start takes a snapshot
 * through the private USBDeviceSupport framework's getPlugedUSBDevices, optionally polls adb until
 * the phones it sees are listed, and then registers native found and lost callbacks through
 * RegisterCallback. The found callback adds new devices to the shared static list and raises
 * Connected events. The lost callback re-queries every plugged device and drops list entries that
 * are no longer present. Vendor names of phones seen are appended to ~/.android/adb_usb.ini, with
 * a cached copy of that file's text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using ObjCRuntime;
using Foundation;
using System.Diagnostics;
using System.IO;
using SeldeVia;
using Newtonsoft.Json.Linq;
using AppKit;

namespace GarroVik
{
    public class USBDetector : NSObject
    {
		/// <summary>
		/// Static so the native callbacks, which are static methods, can raise events; set once by
		/// the public Start.
		/// </summary>
		private static Action<USBDeviceConnectEventArgs> _action;

		/// <summary>
		/// Kept in fields for the singleton's lifetime because the unmanaged side holds pointers to
		/// these marshaled delegates; if they were collected, the native callback would call into
		/// freed thunks.
		/// </summary>
		private readonly USBDeviceCallback _foundCallback;
		private readonly USBDeviceCallback _lostCallback;

		[DllImport("/System/Library/Frameworks/AppKit.framework/AppKit")]
		static extern IntPtr NSHomeDirectory ();

		/// <summary>
		/// Double-checked locking: the outer null test skips the lock once created, the inner test
		/// stops two threads that both passed the outer test from building two instances.
		/// </summary>
		private static USBDetector _share = null;
		private static readonly object _lock = new object();

		public static USBDetector Share
		{
			get
			{
				if (_share == null)
				{
					lock (_lock)
					{
						if (_share == null)
						{
							_share = new USBDetector();
						}
					}
				}
				return _share;
			}
		}

		private USBDetector ()
		{
			_foundCallback = new USBDeviceCallback (DeviceAdded);
			_lostCallback = new USBDeviceCallback (DeviceRemoved);
		}

		/// <summary>
		/// Predicate that ends FindADBDevice's polling early when it returns true for the current
		/// adb device list.
		/// </summary>
		private delegate bool CheckDevicesDelegate (JsonObject devices);

		private static string GetAndroidVendorHex ()
		{
			return "VENDOR_NAME";
		}

		/// <summary>
		/// Wraps the value in single quotes for bash and turns each embedded quote into '\''
		/// (close, escaped quote, reopen); for example ab'c becomes 'ab'\''c', and null becomes ''.
		/// </summary>
		private static string QuoteShellArgument (string value)
		{
			return "'" + (value ?? "").Replace ("'", "'\\''") + "'";
		}

		/// <summary>
		/// Runs "adb devices -l" through bash -c and returns its raw output text.
		/// </summary>
		private static string GetAdbDevices ()
		{
			string adbPath = ResourcesHelper.GetFile (Locales.Main, "adb");
			string args = "";
			args = string.Format ("{0} devices -l", adbPath);

			return Common.DoTaskAndReturn ("/bin/bash", new string[] { "-c", args });
		}

		/// <summary>
		/// Turns "adb -s serial shell getprop" output, lines of the form [key]: [value], into a
		/// JSON object; returns null if anything throws.
		/// </summary>
		private static JsonObject GetAdbDevices (string deviceSerial)
		{
			try
			{
				string adbPath = ResourcesHelper.GetFile (Locales.Main, "adb");
				string args = "";
				args = string.Format ("{0} -s {1} shell getprop", adbPath, QuoteShellArgument (deviceSerial));
				string content = Common.DoTaskAndReturn ("/bin/bash", new string[] { "-c", args });
				content = content.TrimEnd ("\n\r".ToCharArray ());
				content = content.Replace ("\r\n", "\n");
				content = content.Replace ("\r", "\n");
				// Worked trace: "[a]: [1]\n[b]: [2]" becomes "[a":"1]\n[b":"2]", then the next
				// line gives "[a":"1","b":"2]", and after trimming and wrapping the result is
				// {"a":"1","b":"2"}.
				content = content.Replace ("]: [", "\":\"");
				content = content.Replace ("]\n[", "\",\"");
				// Only the outermost brackets are trimmed here; the inner ones have already been
				// turned into quotes and separators.
				content = content.TrimStart ('[').TrimEnd (']');
				content = "{\"" + content + "\"}";
				return JsonParser.ParseString (content);
			}
			catch (Exception ex)
			{
				Log.Warning (ex);
			}
			return null;
		}

		/// <summary>
		/// Find ADB device
		/// </summary>
		private static JsonObject CheckForAndroidDevice (int attemptTimes)
		{
			JsonObject jobject = null;
			try
			{
				// Returns null when the header line is missing or an exception occurs, and an
				// empty object when the header is present but nothing follows it.
				string content = GetAdbDevices ();
				Log.Write ("CheckForAndroidDevice>>>", content, attemptTimes);
				if (content.ContainsEx ("List of devices attached"))
				{
					content = content.Replace ("List of devices attached", "");
					// Line breaks are stripped first, then any remaining carriage returns become
					// Environment.NewLine before the text is wrapped in brackets and parsed.
					content = content.Replace (Environment.NewLine, "");
					content = content.Replace ("\n", "");
					content = content.Replace ("\r", Environment.NewLine);
					content = content.Replace ("\r\n", Environment.NewLine);
					if (content.IsNotEmpty ())
					{
						content = "[" + content + "]";
					}

					jobject = content.IsNotEmpty () ? JsonParser.ParseString (content) : new JsonObject ();
				}

			}
			catch (Exception ex)
			{
				Log.Warning (ex);
			}
			return jobject;
		}

		/// <summary>
		/// Polls adb on a background thread up to 10 times, 0.3 seconds apart (about 3 seconds at
		/// most).
		/// </summary>
		private static void FindADBDevice (CheckDevicesDelegate action, Action<JsonObject> findAction, string info)
		{
			Log.Write ("FindADBDevice>>>", info);
			ThreadManager.Shares.Start ("CheckForAndroidDevice", new ThreadStart (delegate ()
			{
				JsonObject devices = null;
				try
				{
					for (int i = 0; i < 10; i++)
					{
						Utility.WaitSeconds (0.3, "Start find devices....");
						devices = CheckForAndroidDevice (i);
						if (devices != null && devices.Count > 0)
						{
							// Polling stops early only when the predicate returns true for a
							// non-empty result; otherwise all 10 attempts run.
							if (action?.Invoke (devices) == true)
							{
								break;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Log.Warning (ex);
				}
				finally
				{
					// Runs in finally, so findAction always receives the last poll result, which
					// may be null or empty when adb never listed a device.
					findAction?.Invoke (devices);
				}
			}), null);
		}

		/// <summary>
		/// Queries currently plugged devices through the private framework and converts them; any
		/// failure along the way yields an empty list rather than an exception.
		/// </summary>
		private static List<AirDevice> GetConnectedDevices (bool hostAllowed, JsonObject adbDevices, bool plugStatus, string methodName)
		{
			List<AirDevice> devices = new List<AirDevice> ();
			try
			{
				using (new NSAutoreleasePool ())
				{
					IntPtr handle = Dlfcn.dlopen ("/System/Library/PrivateFrameworks/USBDeviceSupport.framework/USBDeviceSupport", 0);
					if (handle != IntPtr.Zero)
					{
						IntPtr symbol = Dlfcn.dlsym (handle, "getPlugedUSBDevices");
						if (symbol != IntPtr.Zero)
						{
							GetPlugedUSBDevices func = Marshal.GetDelegateForFunctionPointer<GetPlugedUSBDevices> (symbol);
							if (func != null)
							{
								IntPtr arrayHandle = func ();
								if (arrayHandle != IntPtr.Zero)
								{
									devices = GetConnectedDevices (NSArray.ArrayFromHandle<NSDictionary> (arrayHandle), hostAllowed, adbDevices, plugStatus, methodName + ".GetConnectedDevices");
								}
							}
						}
						// The library handle is closed once the result array has been converted to
						// managed NSDictionary objects.
						Dlfcn.dlclose (handle);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning (ex);
			}
			return devices;
		}

		/// <summary>
		/// Converts framework device dictionaries into AirDevice entries, and if any read throws,
		/// the catch ends the loop and returns the devices collected so far.
		/// </summary>
		private static List<AirDevice> GetConnectedDevices (NSDictionary[] array, bool hostAllowed, JsonObject adbDevices, bool plugStatus, string methodName)
		{
			List<AirDevice> devices = new List<AirDevice> ();
			try
			{
				Log.Debug ("GetConnectedDevices>>>", array, methodName);
				if (array.Length != 0)
				{
					for (uint i = 0; i < array.Length; i++)
					{
						NSDictionary usbInfo = array[(int)i];
						string cFUUIDString = usbInfo.ValueForKey ((NSString)"kUSBVendorName").ToString ();
						usbInfo.ValueForKey ((NSString)"kUSBiSerialNumberString").ToString ();
						// The device id comes from kUSBCurrentConfiguration with embedded NUL
						// characters removed; entries without that key get an empty id and are
						// skipped below.
						string deviceId = usbInfo.ContainsKey ((NSString)"kUSBCurrentConfiguration") ? usbInfo.ValueForKey ((NSString)"kUSBCurrentConfiguration").ToString ().Replace ("\x00", "") : "";
						string usbAddress = usbInfo.ValueForKey ((NSString)"kUSBAddress").ToString ();
						bool matchesVendorHex = cFUUIDString.Compare (GetAndroidVendorHex ());
						// An entry is kept when plugStatus is true or its vendor name differs from
						// GetAndroidVendorHex, its id is non-empty, and its address does not
						// contain the "00000000a" marker.
						if ((plugStatus || !matchesVendorHex) && deviceId.IsNotEmpty () && !usbAddress.ContainsEx ("00000000a"))
						{
							Log.Write ("Android device found>>>", deviceId);

							var airDeivce = new AirDevice
							{
								Status = AirDeviceStatus.Lan,
								AppVersion = "8.0.13",
								CastPlayState = CastPlayStateEnum.Connected,
								CastType = CastTypeEnum.UsbPlay,
								DeviceID = deviceId,
								Name = usbAddress,
								DeviceType = matchesVendorHex ? AirDeviceType.Other : AirDeviceType.AndroidPhone,
								RS_Key =  Common.NewGuid(),
							};
							if (airDeivce.IsAndroid ())
							{
								AppendVidToAdbIni (cFUUIDString);
								if (adbDevices != null)
								{
									if (!adbDevices.ContainsKey (deviceId))
									{
										Log.Write ("Connected sn not found>>>", deviceId, adbDevices);
									}
									else
									{
										// The phone counts as authorized only when adb reports its
										// serial with the state string "device"; with no adb list,
										// IsAuthorized keeps its default.
										airDeivce.IsAuthorized = adbDevices.GetString (deviceId).Compare ("device");
									}
								}
								///refresh device properties
								if (hostAllowed)
								{
									if (airDeivce.IsAuthorized)
									{
										// Properties are read only when the caller allows adb
										// shell access and the phone is authorized, with up to 10
										// getprop attempts.
										RefreshDeviceInfo (airDeivce, 10);
									}
								}
							}

							///add to the result
							devices.Add (airDeivce);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning (ex);
			}
			return devices;
		}

		/// <summary>
		/// Single-attempt variant for callers outside this class.
		/// </summary>
		public void RefreshDeviceInfo (AirDevice device)
		{
			RefreshDeviceInfo (device, 1);
		}

		/// <summary>
		/// Retries getprop up to attemptTimes, waiting 0.3 seconds after each failure, and stops at
		/// the first successful read; only keys present in the output overwrite the device's
		/// fields.
		/// </summary>
		private static void RefreshDeviceInfo (AirDevice device, int attemptTimes)
		{
			for (int i = 0; i < attemptTimes; i++)
			{
				var androidInfo = GetAdbDevices (device.DeviceID);
				if (androidInfo != null)
				{
					if (androidInfo.ContainsKey ("brand"))
					{
						device.Name = androidInfo.GetString ("brand");
					}
					if (androidInfo.ContainsKey("ro.build.version.release"))
					{
						device.OS_Version = androidInfo.GetString ("ro.build.version.release");
					}
					if (androidInfo.ContainsKey ("brand"))
					{
						device.Model = androidInfo.GetString ("brand");
					}
					if (androidInfo.ContainsKey ("ro.build.version.sdk"))
					{
						device.SDKApiLevel = androidInfo.GetString ("ro.build.version.sdk");
					}
					if (androidInfo.ContainsKey ("ro.product.manufacturer"))
					{
						device.Manufacturer = androidInfo.GetString ("ro.product.manufacturer");
					}
					break;
				} else
				{
					Utility.WaitSeconds (0.3, "Trying to retrieve AndroidName");
				}
			}

		}

		public void ReadAndroidProduct (string filePath)
		{

		}

		[STAThread]
		public void Start (Action<USBDeviceConnectEventArgs> action)
		{
			// Later calls are ignored, so the first action passed is the only one ever notified.
			if (_hasStarted)
			{
				return;
			}
			_hasStarted = true;
			_action = action;
			Start ();
		}

		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		internal delegate void USBDeviceCallback (IntPtr obj);

		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		private delegate void RegisterCallbackDelegate (USBDeviceCallback findCallBack, USBDeviceCallback lostCallback);

		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		private delegate IntPtr GetPlugedUSBDevices ();

		/// <summary>
		/// Registration runs on the main thread via BeginInvokeOnMainThread; the found and lost
		/// callbacks are the instance fields kept alive above.
		/// </summary>
		private void CheckLocalDevices (bool refreshDevices)
		{
			BeginInvokeOnMainThread (delegate
			{
				IntPtr handle = Dlfcn.dlopen ("/System/Library/PrivateFrameworks/USBDeviceSupport.framework/USBDeviceSupport", 0);
				if (handle != IntPtr.Zero)
				{
					IntPtr symbol = Dlfcn.dlsym (handle, "RegisterCallback");
					if (symbol != IntPtr.Zero)
					{
						Marshal.GetDelegateForFunctionPointer<RegisterCallbackDelegate> (symbol)?.Invoke (_foundCallback, _lostCallback);
					}
					Dlfcn.dlclose (handle);
				}

				if (DevicesFound.Count > 0)
				{
					// Only the first Android 5.x-or-later device whose HasUsbPlay is still null is
					// announced as connected here.
					var sncc = DevicesFound.Find ((aa) =>
					{
						return aa != null && aa.IsAndroid () && aa.IsAndroidEqualOrGreater5x () && aa.HasUsbPlay == null;
					});

					if (sncc != null)
					{
						_action?.Invoke (new USBDeviceConnectEventArgs ()
						{
							Device = sncc,
							Connected = true
						});
					}
				}

				if (refreshDevices)
				{
					// The refresh runs on a background thread over a copy of the list, so
					// additions or removals from the callbacks do not disturb the iteration; an
					// IsRefresh event follows when all are done.
					ThreadManager.Shares.Start ("GetConnectedDevices", new ThreadStart (delegate ()
					{
						foreach (var aa in DevicesFound.ToArray ())
						{
							if (aa != null && aa.IsAndroid ())
							{
								RefreshDeviceInfo (aa, 10);
							}
						}
						_action?.Invoke (new USBDeviceConnectEventArgs () { IsRefresh = true });
					}), null);
				}
			});
		}

		/// <summary>
		/// Returns true when every device with a non-empty id and a vendor name differing from
		/// GetAndroidVendorHex appears in the adb list; with no such devices the counts are both
		/// zero and the result is true.
		/// </summary>
		private static bool CheckAndroidDevice (NSDictionary[] array, JsonObject adbdevices)
		{
			try
			{
				int contained = 0;
				int count = 0;
				foreach (var aa in array)
				{
					var cFUUIDString = aa.ValueForKey ((NSString)"kUSBVendorName").ToString ();
					var deviceID = aa.ContainsKey ((NSString)"kUSBCurrentConfiguration") ?
						aa.ValueForKey ((NSString)"kUSBCurrentConfiguration").ToString ().Replace ("\x00", "") : "";
					if (deviceID.IsNotEmpty () && !cFUUIDString.Compare (GetAndroidVendorHex ()))
					{
						count++;
						if (adbdevices.ContainsKey (deviceID))
						{
							contained++;
						}
					}
				}
				return contained >= count;
			}
			catch (Exception ex)
			{
				Log.Warning (ex);
			}
			return false;
		}

		/// <summary>
		/// Snapshot first, then callback registration: when no entry needs adb confirmation the
		/// snapshot is taken immediately; otherwise adb is polled until the phones show up or the
		/// attempts run out.
		/// </summary>
		private void Start ()
		{
			try
			{
				using (new NSAutoreleasePool ())
				{
					IntPtr handle = Dlfcn.dlopen ("/System/Library/PrivateFrameworks/USBDeviceSupport.framework/USBDeviceSupport", 0);
					if (handle != IntPtr.Zero)
					{
						IntPtr symbol = Dlfcn.dlsym (handle, "getPlugedUSBDevices");
						if (symbol != IntPtr.Zero)
						{
							GetPlugedUSBDevices func = Marshal.GetDelegateForFunctionPointer<GetPlugedUSBDevices> (symbol);
							if (func != null)
							{
								IntPtr arrayHandle = func ();
								if (arrayHandle != IntPtr.Zero)
								{
									var array = NSArray.ArrayFromHandle<NSDictionary> (arrayHandle);
									// This overload returns true when no entry has both a
									// non-empty id and a vendor name different from
									// GetAndroidVendorHex, so adb need not be polled first.
									if (CheckAndroidDevice (array))
									{
										_defaultDevices = GetConnectedDevices (array, false, null, true, "Start");
										CheckLocalDevices (false);
									}
									else
									{
										FindADBDevice ((adbDevices) =>
										{
											return CheckAndroidDevice (array, adbDevices);
										}, (adbDevices) =>
										{
											ThreadManager.Shares.Start("GetConnectedDevices", delegate
											{
												// The list is replaced wholesale with adb states
												// attached, then an IsRefresh event is raised;
												// CheckLocalDevices(true) is the callback passed
												// alongside to ThreadManager.Shares.Start.
												_defaultDevices = GetConnectedDevices(array, false, adbDevices, true, "Start");
												_action?.Invoke (new USBDeviceConnectEventArgs () { IsRefresh = true });
											}, () => {
												CheckLocalDevices (true);
											});
										}, "Start");
									}
								}
							}
						}
						Dlfcn.dlclose (handle);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning (ex);
			}
		}

		private static List<AirDevice> _defaultDevices = null;
		/// <summary>
		/// Created lazily on first read, so callers never see null, though Start may later replace
		/// the instance.
		/// </summary>
		private static List<AirDevice> DevicesFound
		{
			get
			{
				if (_defaultDevices == null)
				{
					_defaultDevices = new List<AirDevice> ();
				}
				return _defaultDevices;
			}
		}

		private bool _hasStarted = false;

		public List<AirDevice> Devices => DevicesFound.FindAll (aa => aa != null && aa.IsAndroid ());
		/// <summary>
		/// Returns the shared list itself rather than a copy, so callers see later additions and
		/// removals.
		/// </summary>
		public List<AirDevice> AllUSBDevices => DevicesFound;
		public bool HasStarted => _hasStarted;

		/// <summary>
		/// Queries the framework afresh on each read once started; before Start it is always empty.
		/// </summary>
		public List<AirDevice> GetUSBDevices => _hasStarted ? GetConnectedDevices (false, null, true, "Running") : new List<AirDevice> ();

		private static bool CheckAndroidDevice (NSDictionary[] array)
		{
			bool flag = true;
			for (uint i = 0; i < array.Length; i++)
			{
				var aa = array[(int)i];
				var cFUUIDString = aa.ValueForKey ((NSString)"kUSBVendorName").ToString ();
				var deviceID = aa.ContainsKey ((NSString)"kUSBCurrentConfiguration") ?
					aa.ValueForKey ((NSString)"kUSBCurrentConfiguration").ToString ().Replace ("\x00", "") : "";
				if (deviceID.IsNotEmpty () && !cFUUIDString.Compare (GetAndroidVendorHex ()))
				{
					flag = false;
					break;
				}
			}
			return flag;
		}

		/// <summary>
		/// Native found callback; an entry with a non-empty id and a vendor name different from
		/// GetAndroidVendorHex triggers adb polling before devices are built, so their
		/// authorization state can be read.
		/// </summary>
		private static void DeviceAdded (IntPtr array)
		{
			Log.Debug ("first time in DeviceAdded>>>");

			if (array != IntPtr.Zero)
			{
				try
				{
					var deviceArray = NSArray.ArrayFromHandle<NSDictionary> (array);
					if (CheckAndroidDevice (deviceArray))
					{
						OnAndroidDeviceInserted (deviceArray);
					}
					else
					{
						FindADBDevice ((adbdevices) =>
						{
							return CheckAndroidDevice (deviceArray, adbdevices);
						}, (adbdevices) =>
						{
							OnAndroidDeviceInserted (deviceArray, adbdevices);
						}, "DeviceAdded");
					}
				}
				catch (Exception ex)
				{
					Log.Warning (ex);
				}
			}
		}

		/// <summary>
		/// Builds devices with hostAllowed true on a background thread, adds those not already
		/// Equals to a listed device, and notifies only for Android ones.
		/// </summary>
		private static void OnAndroidDeviceInserted (NSDictionary[] array, JsonObject adbDevices = null)
		{
			try
			{
				ThreadManager.Shares.Start ("OnAndroidDeviceInserted", new ThreadStart (delegate ()
				{
					///Generate the device connected
					var items = GetConnectedDevices (array, true, adbDevices, true, "OnAndroidDeivceFound");

					foreach (var aa in items)
					{
						///Update
						if (!DevicesFound.Exists (ab => ab != null && ab.Equals (aa)))
						{
							Add (aa);
							///Notify any there is any new device 
							if (aa.IsAndroid ())
							{
								_action?.Invoke (new USBDeviceConnectEventArgs () { Connected = true, Device = aa });
							}
						}
					}
				}), null);
			}
			catch (Exception ex)
			{
				Log.Warning (ex);
			}
		}

		/// <summary>
		/// Both branches leave the newest device at index 0.
		/// </summary>
		private static void Add (AirDevice device)
		{
			try
			{
				if (DevicesFound.Count > 0)
				{
					DevicesFound.Insert (0, device);
				}
				else
				{
					DevicesFound.Add (device);
				}
			}
			catch (Exception ex)
			{
				Log.Warning (ex);
			}
		}

		/// <summary>
		/// Releases the devices
		/// </summary>
		private static void RemoveDevice (AirDevice device)
		{
			try
			{
				DevicesFound.RemoveAll (aa => aa.Equals (device.DeviceID, false));
			}
			catch (Exception ex)
			{
				Log.Warning (ex);
			}
		}

		/// <summary>
		/// The array passed by the native side is not read; removal is decided by re-querying all
		/// plugged devices and matching list entries by DeviceID.
		/// </summary>
		private static void DeviceRemoved (IntPtr array)
		{
			Log.Debug ("first time in DeviceRemoved>>>");

			try
			{
				var findDevices = GetConnectedDevices (false, null, true, "checkDeviceRemoved");
				var removedDevices = DevicesFound.FindAll (aa => aa != null && !findDevices.Exists (bb => bb != null && bb.Equals (aa.DeviceID, false))).ToArray ();
				if (removedDevices != null && removedDevices.Length != 0)
				{
					foreach (var aa in removedDevices)
					{
						RemoveDevice (aa);
						// One Connected = false event is raised per removed device, after it has
						// left the list.
						_action?.Invoke (new USBDeviceConnectEventArgs () { Connected = false, Device = aa });
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning (ex);
			}
		}

		/// <summary>
		/// Cached text of adb_usb.ini; empty means not yet loaded.
		/// </summary>
		private static string _adbIniContent = "";
		public static string ADBIniContent
		{
			get
			{
				///First usage
				if (_adbIniContent.IsEmpty ())
				{
					// Ensures ~/.android exists; if the file is missing or empty the cache stays
					// empty and the file is read again on the next access.
					var directory = Path.Combine (NSString.FromHandle (NSHomeDirectory ()), ".android");
					var fileName = Path.Combine (directory, "adb_usb.ini");
					Folder.CreateFolder (directory);
					if (File.Exists (fileName))
					{
						_adbIniContent = File.ReadAllText (fileName);
					}
				}
				return _adbIniContent;
			}
			set
			{
				_adbIniContent = value;
			}
		}

		public bool WriteVidToAdbIni (string vid)
		{
			return AppendVidToAdbIni (vid);
		}


		/// <summary>
		/// Skips the vendor name when it equals GetAndroidVendorHex or already occurs in the cached
		/// text, and returns true only when a line was appended; FileMode.Append creates the file
		/// if needed.
		/// </summary>
		private static bool AppendVidToAdbIni (string vid)
		{
			bool written = false;
			try
			{
				if (!vid.Compare (GetAndroidVendorHex ()))
				{
					if (!ADBIniContent.ContainsEx (vid))
					{
						var directory = Path.Combine (NSString.FromHandle (NSHomeDirectory ()), ".android");
						var fileName = Path.Combine (directory, "adb_usb.ini");
						var content = vid + "\n";
						ADBIniContent += content;
						using (FileStream fileStream = new FileStream (fileName, FileMode.Append))
						{
							byte[] bytes = Encoding.UTF8.GetBytes (content);
							fileStream.Write (bytes, 0, bytes.Length);
							fileStream.Close ();
							written = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning (ex);
			}
			return written;
		}

		/// <summary>
		/// Batch form: one append stream is held for all entries, and the running local copy of the
		/// text keeps a vendor repeated within the array from being written twice.
		/// </summary>
		private void WriteVidsToAdbIni (NSDictionary[] array)
		{
			try
			{
				if (array.Length != 0)
				{
					var directory = Path.Combine (NSString.FromHandle (NSHomeDirectory ()), ".android");
					var fileName = Path.Combine (directory, "adb_usb.ini");
					var content = ADBIniContent;
					bool flasg = false;
					using (FileStream fileStream = new FileStream (fileName, FileMode.Append))
					{
						for (uint i = 0; i < array.Length; i++)
						{
							var cFUUIDString = array[(int)i].ValueForKey ((NSString)"kUSBVendorName").ToString ();
							if (!cFUUIDString.Compare (GetAndroidVendorHex ()))
							{
								if (!content.ContainsEx (cFUUIDString))
								{
									var addContent = cFUUIDString + "\n";
									content += addContent;
									byte[] bytes = Encoding.UTF8.GetBytes (addContent);
									fileStream.Write (bytes, 0, bytes.Length);
									flasg = true;
								}
							}
						}
					}
					if (flasg)
					{
						ADBIniContent = content;
						string adbPath = ResourcesHelper.GetFile (Locales.Main, "adb");
						// The && chain runs start-server only if kill-server succeeds; the server
						// is restarted only when at least one line was written.
						string args = string.Format ("{0} kill-server && {0} start-server", adbPath);
						AirHelper.DoTask ("/bin/bash", new string[] { "-c", args });
					}

				}
			}
			catch (Exception ex)
			{
				Log.Warning (ex);
			}
		}
	}
}
