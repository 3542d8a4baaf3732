/*
 * Wraps one native device handle from the MobileDevice layer and gives access to its lockdown
 * values, its service sockets and AFC file operations. Constructing with a handle runs
 * InitializeConnection. That method connects, reads device info, validates or creates pairing,
 * opens a session, starts the AFC and notification services, then closes the session and
 * connection again while leaving the service sockets and AFC handles open. Later calls such as
 * GetDeviceValue and StartService reopen a connection and session only for their own duration,
 * tracked through isDeviceConnected and isSessionStarted, and undo only what they opened
 * themselves. File operations take an AFC handle, with shortcuts for defaultAfcHandle and
 * mobileAfcHandle. Uploads and downloads recurse over directories and report through progress and
 * cancel callbacks, and DisconnectFromPhone closes the tracked handles and sockets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SeldeVia;

public class iPhoneDevice : AirDeviceBase
{
	/// <summary>
	/// Feature flags that InitializeFeatureFlags sets from version comparisons; the parameterless
	/// constructor leaves all four true. This one chooses AFCFileInfoOpen with per-pair key/value
	/// reads over AFCGetFileInfo, which returns one flat buffer.
	/// </summary>
	private bool useFileInfoOpen;

	/// <summary>
	/// When set, StartService tries AMDeviceSecureStartService first and records a
	/// ServiceConnectionInfo for the socket; otherwise only AMDeviceStartService is used.
	/// </summary>
	private bool useSecureServiceConnection;

	/// <summary>
	/// Makes InitializeConnection pair through AMDevicePairWithOptions instead of AMDevicePair when
	/// validation fails.
	/// </summary>
	private bool usePairWithOptions;

	/// <summary>
	/// When set, DisconnectFromPhone does not call AMDeviceRelease on deviceRef.
	/// </summary>
	private bool skipDeviceRelease;

	/// <summary>
	/// True between a successful Connect and the next Disconnect. It lets Connect be called
	/// repeatedly, and lets helpers tell whether they opened the connection themselves and must
	/// close it.
	/// </summary>
	private bool isDeviceConnected;

	/// <summary>
	/// True while a session is treated as open. InitializeConnection also sets it by hand so that
	/// value reads made before the real session skip starting one.
	/// </summary>
	private bool isSessionStarted;

	private string identifier;

	private nint deviceRef;

	private string deviceName;

	private string initialDeviceName;

	private string productType;

	private string productVersion;

	/// <summary>
	/// Service sockets, where zero means not started. StartService returns early when the socket
	/// passed by ref is already positive, and CloseService sets it back to zero.
	/// </summary>
	private int springboardSocket;

	private int notificationSocket;

	private int afcSocket;

	/// <summary>
	/// Socket of the second AFC service that StartJailbreakAfcService tries; when it starts, the
	/// AFC handle opened over it becomes defaultAfcHandle.
	/// </summary>
	private int jailbreakAfcSocket;

	/// <summary>
	/// AFC handle opened over afcSocket by StartAfcService and registered in afcConnections.
	/// </summary>
	private nint mobileAfcHandle;

	/// <summary>
	/// Handle used by the overloads that take no handle. InitializeConnection falls back to
	/// mobileAfcHandle when nothing else set it.
	/// </summary>
	private nint defaultAfcHandle;

	private nint auxiliaryAfcHandle;

	/// <summary>
	/// Plist text of the springboard icon state captured by StartJailbreakAfcService, searched
	/// there for a marker string.
	/// </summary>
	private string springboardIconState;

	private bool jailbroken;

	private bool isConnected;

	/// <summary>
	/// Set to 1 when the jailbreak AFC service started or the icon state text contains the marker,
	/// otherwise 0.
	/// </summary>
	private int jailbreakState;

	/// <summary>
	/// Seconds from UTC passed into every iPhoneFileInfo this class builds. It holds 28800 until
	/// LoadTimeZoneOffset reads the device's value.
	/// </summary>
	private int timeZoneOffset;

	private iPhonePath devicePath;

	/// <summary>
	/// Lock file held during a sync; EndSync unlocks and closes it.
	/// </summary>
	private iPhoneFile syncLockFile;

	/// <summary>
	/// Secure service connections keyed by socket number. send_message and receive_message look the
	/// socket up here to choose between raw socket IO and AMDServiceConnection IO.
	/// </summary>
	private Dictionary<int, ServiceConnectionInfo> serviceConnections;

	/// <summary>
	/// AFC handles opened with blnInclude set, keyed by the service socket they run over, so that
	/// DisconnectFromPhone can close both the handle and the socket.
	/// </summary>
	private Dictionary<int, nint> afcConnections;

	/// <summary>
	/// House-arrest connections whose AfcHandle and Socket fields DisconnectFromPhone closes and
	/// zeroes in place.
	/// </summary>
	private Dictionary<HouseArrestType, HouseArrestConnection> houseArrestConnections;

	private Dictionary<string, FileSharingPackageInfo> fileSharingPackages;

	/// <summary>
	/// USB unless SetDevice passes another mode. WIFI forces the service-connection paths in
	/// OpenAFCConnection, send_message and receive_message.
	/// </summary>
	private ConnectMode connectMode;

	private kAMDError connectError;

	/// <summary>
	/// Serialises StartService, so two callers cannot start a service into the same socket field at
	/// once.
	/// </summary>
	private object serviceLock;

	/// <summary>
	/// Guards auxiliaryAfcHandle in CloseAuxiliaryAfcConnection.
	/// </summary>
	private object afcLock;

	/// <summary>
	/// 1048576 bytes (1 MiB). It is the first receive buffer size in receive_message and, plus one,
	/// the chunk size for file uploads and downloads.
	/// </summary>
	private int bufferSize;

	public event EventHandler DeviceNameChanged;

	public nint DeviceRef
	{
		get
		{
			return deviceRef;
		}
		set
		{
			deviceRef = value;
		}
	}

	internal nint GetDefaultAfcHandle()
	{
		return defaultAfcHandle;
	}

	public nint MobileAfcHandle
	{
		get
		{
			return mobileAfcHandle;
		}
	}

	public nint DefaultAfcHandle
	{
		get
		{
			return defaultAfcHandle;
		}
	}

	public bool Jailbreaked
	{
		get
		{
			return jailbroken;
		}
	}

	public bool IsConnected
	{
		get
		{
			return isConnected;
		}
	}

	public int TimeZoneOffsetFromUTC
	{
		get
		{
			return timeZoneOffset;
		}
	}

	/// <summary>
	/// Leaves deviceRef zero and does not connect. The feature flags keep their true defaults
	/// because InitializeFeatureFlags is not run here.
	/// </summary>
	public iPhoneDevice()
	{
		useFileInfoOpen = true;
		useSecureServiceConnection = true;
		usePairWithOptions = true;
		skipDeviceRelease = true;
		identifier = "";
		deviceRef = IntPtr.Zero;
		deviceName = string.Empty;
		initialDeviceName = "";
		productType = string.Empty;
		productVersion = string.Empty;
		mobileAfcHandle = IntPtr.Zero;
		defaultAfcHandle = IntPtr.Zero;
		auxiliaryAfcHandle = IntPtr.Zero;
		springboardIconState = string.Empty;
		timeZoneOffset = 28800;
		serviceConnections = new Dictionary<int, ServiceConnectionInfo>();
		afcConnections = new Dictionary<int, nint>();
		houseArrestConnections = new Dictionary<HouseArrestType, HouseArrestConnection>();
		connectMode = ConnectMode.USB;
		serviceLock = new object();
		afcLock = new object();
		bufferSize = 1048576;
	}

	/// <summary>
	/// InitializeFeatureFlags runs before SetDevice because SetDevice goes straight into
	/// InitializeConnection, which already reads the pairing and secure-service flags. Constructing
	/// with a handle therefore talks to the device at once.
	/// </summary>
	public iPhoneDevice(nint deviceRef, ConnectMode mode)
	{
		useFileInfoOpen = true;
		useSecureServiceConnection = true;
		usePairWithOptions = true;
		skipDeviceRelease = true;
		identifier = "";
		this.deviceRef = IntPtr.Zero;
		deviceName = string.Empty;
		initialDeviceName = "";
		productType = string.Empty;
		productVersion = string.Empty;
		mobileAfcHandle = IntPtr.Zero;
		defaultAfcHandle = IntPtr.Zero;
		auxiliaryAfcHandle = IntPtr.Zero;
		springboardIconState = string.Empty;
		timeZoneOffset = 28800;
		serviceConnections = new Dictionary<int, ServiceConnectionInfo>();
		afcConnections = new Dictionary<int, nint>();
		houseArrestConnections = new Dictionary<HouseArrestType, HouseArrestConnection>();
		connectMode = ConnectMode.USB;
		serviceLock = new object();
		afcLock = new object();
		bufferSize = 1048576;
		InitializeFeatureFlags();
		SetDevice(deviceRef, mode);
	}

	/// <summary>
	/// Does nothing while isDeviceConnected is set. The flag is set only on kAMDSuccess, and the
	/// native code is returned for the caller to inspect.
	/// </summary>
	public kAMDError Connect()
	{
		kAMDError lockdownError = kAMDError.kAMDSuccess;
		try
		{
			if (!isDeviceConnected)
			{
				lockdownError = (kAMDError)MobileDevice.AMDeviceConnect(deviceRef);
				if (lockdownError == kAMDError.kAMDSuccess)
				{
					isDeviceConnected = true;
				}
			}
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(159200));
		}
		return lockdownError;
	}

	/// <summary>
	/// Read lazily through GetDeviceValue. string.Concat turns a null result into an empty string,
	/// so a failed lookup is cached as empty and retried on the next access; ProductType and
	/// ProductVersion follow the same pattern.
	/// </summary>
	public override string Name
	{
		get
		{
			if (string.IsNullOrEmpty(deviceName))
			{
				deviceName = string.Concat(GetDeviceValue(DeviceInfoKey.DeviceName));
			}
			return deviceName;
		}
	}

	public string ProductType
	{
		get
		{
			if (string.IsNullOrEmpty(productType))
			{
				productType = string.Concat(GetDeviceValue(DeviceInfoKey.ProductType));
			}
			return productType;
		}
	}

	public string ProductVersion
	{
		get
		{
			if (string.IsNullOrEmpty(productVersion))
			{
				productVersion = string.Concat(GetDeviceValue(DeviceInfoKey.ProductVersion));
			}
			return productVersion;
		}
	}

	public override string DeviceID
	{
		get
		{
			return Identifier;
		}
		set
		{
			identifier = value;
		}
	}

	/// <summary>
	/// Cached after the first successful read. The CF value copied from the device is converted and
	/// then released in the finally block, so if the copy throws, identifier stays empty and the
	/// next access tries again.
	/// </summary>
	public string Identifier
	{
		get
		{
			if (string.IsNullOrEmpty(identifier))
			{
				nint value = IntPtr.Zero;
				try
				{
					value = MobileDevice.AMDeviceCopyDeviceIdentifier(deviceRef);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
				}
				finally
				{
					if (value != IntPtr.Zero)
					{
						identifier = CoreFoundation.ManagedTypeFromCFType(value).ToString();
						CoreFoundation.CFRelease(value);
					}
				}
			}
			return identifier;
		}
	}

	public kAMDError ConnectError
	{
		get
		{
			return connectError;
		}
		set
		{
			connectError = value;
		}
	}

	public object GetDeviceValue(DeviceInfoKey key)
	{
		return GetDeviceValue(null, key);
	}

	public object GetDeviceValue(string key)
	{
		return GetDeviceValue(null, key);
	}

	/// <summary>
	/// The enum member's name is the lockdown key string sent to the device.
	/// </summary>
	public object GetDeviceValue(string domain, DeviceInfoKey key)
	{
		return GetDeviceValue(domain, key.ToString());
	}

	/// <summary>
	/// Brackets AMDeviceCopyValue with a connection and a session. It opens only what is not
	/// already open and closes only what it opened here, so calls made inside InitializeConnection
	/// or StartService reuse the outer connection and session. It returns null when Connect fails
	/// or the session cannot start; in the second case a connection made here is still closed.
	/// Exceptions are logged and give null.
	/// </summary>
	public object GetDeviceValue(string domain, string key)
	{
		object result = null;
		try
		{
			bool connectedHere = false;
			bool sessionStartedHere = false;
			bool sessionReady = true;
			if (!isDeviceConnected)
			{
				if (Connect() != kAMDError.kAMDSuccess)
				{
					return result;
				}
				connectedHere = true;
			}
			if (!isSessionStarted)
			{
				if (StartSession(false) == kAMDError.kAMDSuccess)
				{
					sessionStartedHere = true;
				}
				else
				{
					sessionReady = false;
				}
			}
			if (sessionReady)
			{
				result = MobileDevice.AMDeviceCopyValue(deviceRef, domain, key);
				if (sessionStartedHere)
				{
					StopSession();
				}
			}
			if (connectedHere)
			{
				Disconnect();
			}
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(156638));
		}
		return result;
	}

	/// <summary>
	/// Clears isDeviceConnected before the native call, so the flag is false even if
	/// AMDeviceDisconnect throws.
	/// </summary>
	public kAMDError Disconnect()
	{
		kAMDError result = kAMDError.kAMDSuccess;
		isDeviceConnected = false;
		try
		{
			result = (kAMDError)MobileDevice.AMDeviceDisconnect(deviceRef);
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(159244));
		}
		return result;
	}

	/// <summary>
	/// Skips the native call while isSessionStarted is set. On kAMDInvalidHostIDError the pairing
	/// is removed and recreated, the session start is tried once more, and the code of that second
	/// attempt is returned.
	/// </summary>
	public kAMDError StartSession(bool blnHeartbeat)
	{
		kAMDError result = kAMDError.kAMDSuccess;
		try
		{
			if (!isSessionStarted)
			{
				result = (kAMDError)MobileDevice.AMDeviceStartSession(deviceRef);
				if (result == kAMDError.kAMDInvalidHostIDError)
				{
					if (MobileDevice.AMDeviceUnpair(deviceRef) == 0 && MobileDevice.AMDevicePair(deviceRef) == 0)
					{
						result = (kAMDError)MobileDevice.AMDeviceStartSession(deviceRef);
					}
				}
				else if (result == kAMDError.kAMDSuccess)
				{
					isSessionStarted = true;
				}
			}
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(159294));
		}
		return result;
	}

	/// <summary>
	/// Clears isSessionStarted before the native call, so the flag is false even if the call
	/// throws.
	/// </summary>
	public kAMDError StopSession()
	{
		kAMDError result = kAMDError.kAMDSuccess;
		isSessionStarted = false;
		try
		{
			result = (kAMDError)MobileDevice.AMDeviceStopSession(deviceRef);
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(159348));
		}
		return result;
	}

	/// <summary>
	/// Stores the handle and mode and immediately runs the full InitializeConnection sequence.
	/// </summary>
	internal void SetDevice(nint device, ConnectMode mode)
	{
		deviceRef = device;
		connectMode = mode;
		InitializeConnection();
	}

	/// <summary>
	/// Unlike the lazy properties, this overwrites all three cached values on every call.
	/// VersionNumber is updated only when a version string came back, and initialDeviceName records
	/// the name read here.
	/// </summary>
	internal void LoadDeviceInfo()
	{
		deviceName = string.Concat(GetDeviceValue(DeviceInfoKey.DeviceName));
		productVersion = string.Concat(GetDeviceValue(DeviceInfoKey.ProductVersion));
		productType = string.Concat(GetDeviceValue(DeviceInfoKey.ProductType));
		if (productVersion.Length > 0)
		{
			VersionNumber = Common.GetVersionNumber(productVersion);
		}
		initialDeviceName = deviceName;
	}

	internal bool IsHostVersionTooLow()
	{
		return false;
	}

	internal bool CheckHostVersion()
	{
		return false;
	}

	/// <summary>
	/// Opens AFC over an already started service socket and returns zero when AFCConnectionOpen
	/// fails or an exception is logged. In WIFI mode, or when the socket has a secure
	/// ServiceConnectionInfo, that secure context is attached before the handle is used. With
	/// blnInclude the handle is stored in afcConnections under the socket, replacing any earlier
	/// entry for it.
	/// </summary>
	public nint OpenAFCConnection(int inSocket, bool blnInclude)
	{
		nint afcHandle = IntPtr.Zero;
		try
		{
			if (MobileDevice.AFCConnectionOpen(inSocket, 0u, ref afcHandle) == 0)
			{
				ServiceConnectionInfo connection = GetServiceConnection(inSocket);
				if (connectMode == ConnectMode.WIFI || (connection != null && connection.IsSecure()))
				{
					MobileDevice.AFCConnectionSetSecureContext(afcHandle, connection.GetSecureContext());
				}
				if (blnInclude)
				{
					afcConnections[inSocket] = afcHandle;
				}
			}
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(155182));
		}
		return afcHandle;
	}

	/// <summary>
	/// Returns null for sockets that have no recorded service connection, such as those from plain
	/// AMDeviceStartService or heartbeat starts.
	/// </summary>
	private ServiceConnectionInfo GetServiceConnection(int socket)
	{
		ServiceConnectionInfo connection = null;
		if (serviceConnections.ContainsKey(socket))
		{
			connection = serviceConnections[socket];
		}
		return connection;
	}

	/// <summary>
	/// Reuses springboardSocket when positive; otherwise starts the service named by the table
	/// entry into that field.
	/// </summary>
	public bool StartSpringboardservices()
	{
		return springboardSocket > 0 || StartService(StringTable.Get(160640), ref springboardSocket, false);
	}

	public bool send_message_managed(int sock, object dict)
	{
		nint message = CoreFoundation.CFTypeFromManagedType(dict);
		return send_message(sock, message);
	}

	/// <summary>
	/// Frames one message as a 4-byte big-endian length followed by the binary property list.
	/// Example: a 300-byte plist goes out as header bytes 00 00 01 2C, then the 300 bytes. Returns
	/// false for a negative socket or a zero message handle, or when either part is sent short.
	/// </summary>
	public bool send_message(int sock, nint hMessage)
	{
		bool result = false;
		if (sock >= 0 && hMessage != IntPtr.Zero)
		{
			nint stream = CoreFoundation.CFWriteStreamCreateWithAllocatedBuffers(IntPtr.Zero, IntPtr.Zero);
			if (stream != IntPtr.Zero && CoreFoundation.CFWriteStreamOpen(stream))
			{
				nint error = IntPtr.Zero;
				if (CoreFoundation.CFPropertyListWriteToStream(hMessage, stream, CFPropertyListFormat.kCFPropertyListBinaryFormat_v1_0, ref error) > 0)
				{
					nint propertyKey = CoreFoundation.kCFStreamPropertyDataWritten;
					nint data = CoreFoundation.CFWriteStreamCopyProperty(stream, propertyKey);
					nint bytes = CoreFoundation.CFDataGetBytePtr(data);
					int length = CoreFoundation.CFDataGetLength(data);
					uint header = MobileDevice.htonl((uint)length);
					int headerSize = Marshal.SizeOf<uint>(header);
					ServiceConnectionInfo connection = GetServiceConnection(sock);
					// A USB socket without a recorded secure connection uses raw send. Everything
					// else goes through AMDServiceConnectionSend so that the connection's secure
					// context is applied.
					if (connectMode == ConnectMode.USB && (connection == null || !connection.IsSecure()))
					{
						if (MobileDevice.send(sock, ref header, headerSize, 0) != headerSize)
						{
							Common.LogException(StringTable.Get(160404));
						}
						else if (MobileDevice.send(sock, bytes, length, 0) != length)
						{
							Common.LogException(StringTable.Get(160462));
						}
						else
						{
							result = true;
						}
					}
					else if (MobileDevice.AMDServiceConnectionSend(connection.Connection, ref header, headerSize) != headerSize)
					{
						Common.LogException(StringTable.Get(160512));
					}
					else if (MobileDevice.AMDServiceConnectionSend(connection.Connection, bytes, length) != length)
					{
						Common.LogException(StringTable.Get(160580));
					}
					else
					{
						result = true;
					}
					CoreFoundation.CFRelease(data);
				}
				CoreFoundation.CFWriteStreamClose(stream);
			}
		}
		// The message text is logged whether or not sending succeeded.
		if (hMessage != IntPtr.Zero)
		{
			Common.LogException(CoreFoundation.CreatePlistString(CoreFoundation.ManagedTypeFromCFType(hMessage)));
		}
		return result;
	}

	/// <summary>
	/// Reads one message framed the way send_message writes it and returns it as a managed object.
	/// It returns null for a negative socket, a bad header, a zero or oversized length, a short
	/// read or a parse failure.
	/// </summary>
	public object receive_message(int sock)
	{
		object result = null;
		try
		{
			if (sock < 0)
			{
				return result;
			}
			int received = -1;
			uint length = 0u;
			uint header = 0u;
			nint buffer = IntPtr.Zero;
			uint totalReceived = 0u;
			ServiceConnectionInfo connection = GetServiceConnection(sock);
			if (connectMode == ConnectMode.USB && (connection == null || !connection.IsSecure()))
			{
				received = MobileDevice.recv(sock, ref header, 4, 0);
				if (received != 4)
				{
					Common.LogException(StringTable.Get(159442));
					return result;
				}
				// The length arrives in network byte order and is converted with ntohl; zero means
				// there is no payload.
				length = MobileDevice.ntohl(header);
				if (length == 0u)
				{
					return result;
				}
				if (length > int.MaxValue)
				{
					Common.LogException(StringTable.Get(159576));
					return result;
				}
				// The buffer starts at the smaller of the length and bufferSize, and doubles
				// (capped at the length) each time it fills. Example for a 3 MiB message: capacity
				// is 1 MiB, then 2 MiB, then min(3 MiB, 4 MiB) = 3 MiB.
				uint capacity = Math.Min(length, (uint)bufferSize);
				buffer = Marshal.AllocCoTaskMem(Convert.ToInt32(capacity));
				if (buffer == IntPtr.Zero)
				{
					Common.LogException(StringTable.Get(159576));
					return result;
				}
				while (totalReceived < length)
				{
					if (totalReceived == capacity)
					{
						capacity = Math.Min(length, capacity * 2u);
						buffer = Marshal.ReAllocCoTaskMem(buffer, Convert.ToInt32(capacity));
					}
					received = MobileDevice.recv(sock, Common.CreateIntPtr(buffer, totalReceived), Convert.ToInt32(capacity - totalReceived), 0);
					if (received <= -1)
					{
						Common.LogException(string.Format(StringTable.Get(159648), received));
						// A receive error pushes totalReceived to length + 1. That ends the loop
						// and fails the totalReceived == length check below, so nothing is parsed.
						totalReceived = Convert.ToUInt32(length + 1u);
					}
					else
					{
						// A zero-byte receive stops the loop with a short count, which also skips
						// the parse.
						if (received == 0)
						{
							Common.LogException(StringTable.Get(159726));
							break;
						}
						totalReceived += (uint)received;
					}
				}
			}
			else
			{
				// Same framing, growth and error handling as the raw branch, but reading through
				// the service connection.
				received = MobileDevice.AMDServiceConnectionReceive(connection.Connection, ref header, 4);
				if (received != 4)
				{
					Common.LogException(string.Format(StringTable.Get(159774), received, header));
					return result;
				}
				length = MobileDevice.ntohl(header);
				if (length == 0u)
				{
					Common.LogException(StringTable.Get(159914) + length);
					return result;
				}
				if (length > int.MaxValue)
				{
					Common.LogException(StringTable.Get(159978));
					return result;
				}
				uint capacity = Math.Min(length, (uint)bufferSize);
				buffer = Marshal.AllocCoTaskMem(Convert.ToInt32(capacity));
				if (buffer == IntPtr.Zero)
				{
					Common.LogException(StringTable.Get(159978));
					return result;
				}
				while (totalReceived < length)
				{
					if (totalReceived == capacity)
					{
						capacity = Math.Min(length, capacity * 2u);
						buffer = Marshal.ReAllocCoTaskMem(buffer, Convert.ToInt32(capacity));
					}
					received = MobileDevice.AMDServiceConnectionReceive(connection.Connection, Common.CreateIntPtr(buffer, totalReceived), Convert.ToInt32(capacity - totalReceived));
					if (received <= -1)
					{
						Common.LogException(string.Format(StringTable.Get(160052), received));
						totalReceived = Convert.ToUInt32(length + 1u);
					}
					else
					{
						if (received == 0)
						{
							Common.LogException(StringTable.Get(160142));
							break;
						}
						totalReceived += (uint)received;
					}
				}
			}
			nint data = IntPtr.Zero;
			nint plist = IntPtr.Zero;
			// Only a complete message is turned into CFData and parsed; after a short or failed
			// read plist stays zero.
			if (totalReceived == length)
			{
				data = CoreFoundation.CFDataCreate(CoreFoundation.kCFAllocatorDefault, buffer, Convert.ToInt32(length));
				if (data == IntPtr.Zero)
				{
					Common.LogException(StringTable.Get(160202));
				}
				else
				{
					nint error = IntPtr.Zero;
					plist = CoreFoundation.CFPropertyListCreateFromXMLData(CoreFoundation.kCFAllocatorDefault, data, CFPropertyListMutabilityOptions.kCFPropertyListImmutable, ref error);
					if (plist == IntPtr.Zero)
					{
						Common.LogException(StringTable.Get(160276) + CoreFoundation.ManagedTypeFromCFType(error).ToString());
						CoreFoundation.CFRelease(data);
						// This early return frees the CFData and the buffer itself, because the
						// shared cleanup below is skipped.
						Marshal.FreeCoTaskMem(buffer);
						return result;
					}
				}
			}
			if (data != IntPtr.Zero)
			{
				CoreFoundation.CFRelease(data);
			}
			if (buffer != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(buffer);
			}
			result = CoreFoundation.ManagedTypeFromCFType(plist);
			if (plist != IntPtr.Zero)
			{
				CoreFoundation.CFRelease(plist);
			}
			if (result != null)
			{
				Common.LogException(CoreFoundation.CreatePlistString(result));
			}
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(160370));
		}
		return result;
	}

	/// <summary>
	/// Sends a two-entry request over the springboard service and returns the decoded reply, or
	/// null if the service cannot start. An open springboardSocket is reused. Otherwise a temporary
	/// socket is started and closed afterwards, and springboardSocket is left untouched.
	/// </summary>
	internal object GetIconState()
	{
		object result = null;
		bool startedHere = false;
		int socket = springboardSocket;
		if (socket <= 0)
		{
			if (!StartService(StringTable.Get(160640), ref socket, false))
			{
				return null;
			}
			startedHere = true;
		}
		Dictionary<object, object> request = new Dictionary<object, object>();
		// Reads ProductVersion only to fill its cache; the value is discarded.
		_ = ProductVersion;
		request.Add(StringTable.Get(46132), StringTable.Get(160810));
		request.Add(StringTable.Get(160838), StringTable.Get(40496));
		if (send_message_managed(socket, request))
		{
			result = receive_message(socket);
		}
		if (startedHere)
		{
			CloseService(ref socket);
		}
		return result;
	}

	/// <summary>
	/// Returns at once when jailbreakAfcSocket is already open. It first captures the springboard
	/// icon state as plist text, then tries the second AFC service. If that service starts, the
	/// device is marked jailbroken and its AFC handle becomes the default. If not, jailbroken is
	/// false and jailbreakState depends on whether the icon state text contains the marker string.
	/// </summary>
	private void StartJailbreakAfcService()
	{
		if (jailbreakAfcSocket > 0)
		{
			return;
		}
		if (StartSpringboardservices())
		{
			object iconState = GetIconState();
			if (iconState != null)
			{
				springboardIconState = CoreFoundation.CreatePlistString(iconState);
			}
		}
		if (StartService(StringTable.Get(155246), ref jailbreakAfcSocket, false))
		{
			jailbroken = true;
			jailbreakState = 1;
			defaultAfcHandle = OpenAFCConnection(jailbreakAfcSocket, true);
			return;
		}
		jailbroken = false;
		if (springboardIconState.Contains(StringTable.Get(155278)))
		{
			jailbreakState = 1;
			return;
		}
		jailbreakState = 0;
	}

	/// <summary>
	/// Starts the AFC service once and opens mobileAfcHandle over it. If the service does not
	/// start, afcSocket stays zero, which InitializeConnection takes as the cue to retry.
	/// </summary>
	private void StartAfcService()
	{
		if (afcSocket > 0)
		{
			return;
		}
		if (StartService(StringTable.Get(155314), ref afcSocket, false))
		{
			mobileAfcHandle = OpenAFCConnection(afcSocket, true);
		}
	}

	internal bool StartService(string serviceName, ref int socket, bool heartbeat)
	{
		return StartService(serviceName, ref socket, heartbeat, null);
	}

	/// <summary>
	/// Holds serviceLock for the whole call. It ensures a connection and a session, starts the
	/// named service into socket, and then closes only the session and connection it opened itself.
	/// The service socket stays open for the caller, and true comes back at once when socket is
	/// already positive.
	/// </summary>
	internal bool StartService(string serviceName, ref int socket, bool heartbeat, Dictionary<object, object> options)
	{
		bool result = false;
		bool retried = false;
		lock (serviceLock)
		{
			if (socket > 0)
			{
				return true;
			}
			bool connectedHere = false;
			bool sessionStartedHere = false;
			bool sessionReady = false;
			// When the session cannot start, the connection is dropped and the loop runs once more
			// from Connect. A second failure leaves sessionReady false, and false is returned
			// after cleanup.
			while (true)
			{
				if (!isDeviceConnected)
				{
					if (Connect() != kAMDError.kAMDSuccess)
					{
						return result;
					}
					connectedHere = true;
				}
				if (isSessionStarted)
				{
					sessionReady = true;
					break;
				}
				if (StartSession(heartbeat) == kAMDError.kAMDSuccess)
				{
					sessionStartedHere = true;
					sessionReady = true;
					break;
				}
				if (retried)
				{
					break;
				}
				Disconnect();
				retried = true;
			}
			if (sessionReady)
			{
				nint connection = IntPtr.Zero;
				nint serviceOptions = IntPtr.Zero;
				if (options != null)
				{
					// This modifies the caller's dictionary. A dictionary that already holds the
					// key makes Add throw ArgumentException, and that exception is not caught
					// here.
					options.Add(StringTable.Get(156026), false);
					serviceOptions = CoreFoundation.CFTypeFromManagedType(options);
				}
				// The secure start is tried first when enabled. If it is disabled or returns
				// nonzero, plain AMDeviceStartService is used and no ServiceConnectionInfo is
				// recorded, so that socket later uses raw send and recv.
				if (useSecureServiceConnection && MobileDevice.AMDeviceSecureStartService(deviceRef, CoreFoundation.StringToCFString(serviceName), serviceOptions, ref connection) == 0)
				{
					socket = MobileDevice.AMDServiceConnectionGetSocket(connection);
					if (socket > 0)
					{
						// Heartbeat services are not recorded, so their sockets also take the raw
						// IO path in send_message and receive_message.
						if (!heartbeat)
						{
							ServiceConnectionInfo info = new ServiceConnectionInfo();
							info.Connection = connection;
							info.SetSecureContext(MobileDevice.AMDServiceConnectionGetSecureIOContext(connection));
							info.Socket = socket;
							Common.LogException(string.Format(StringTable.Get(156064), serviceName, info.IsSecure()));
							serviceConnections[socket] = info;
						}
						result = true;
					}
				}
				else if (MobileDevice.AMDeviceStartService(deviceRef, CoreFoundation.StringToCFString(serviceName), ref socket, IntPtr.Zero) == 0)
				{
					result = true;
				}
				if (sessionStartedHere)
				{
					StopSession();
				}
			}
			if (connectedHere)
			{
				Disconnect();
			}
		}
		return result;
	}

	/// <summary>
	/// Closes the socket and drops its service connection record. The caller's variable is always
	/// set to zero, even when the socket was not positive or closing threw.
	/// </summary>
	internal kAMDError CloseService(ref int socket)
	{
		kAMDError result = kAMDError.kAMDSuccess;
		if (socket > 0)
		{
			try
			{
				result = (kAMDError)MobileDevice.closesocket(socket);
				if (serviceConnections.ContainsKey(socket))
				{
					serviceConnections.Remove(socket);
				}
			}
			catch
			{
			}
		}
		socket = 0;
		return result;
	}

	/// <summary>
	/// Ends the sync only when the posted notification name equals the table entry; other names are
	/// ignored.
	/// </summary>
	private void OnNotification(nint name, nint userInfo)
	{
		if (CoreFoundation.ReadCFStringFromIntPtr(name) == StringTable.Get(155578))
		{
			EndSync();
		}
	}

	/// <summary>
	/// Releases the sync lock file if one is held, posts a notification on notificationSocket and
	/// pauses 200 ms. Exceptions are written to the console and not rethrown.
	/// </summary>
	public void EndSync()
	{
		try
		{
			if (syncLockFile != null)
			{
				syncLockFile.Unlock();
				syncLockFile.Close();
			}
			syncLockFile = null;
			nint notification = CoreFoundation.StringToCFString(StringTable.Get(158358));
			MobileDevice.AMDPostNotification(notificationSocket, notification, 0u);
			CoreFoundation.CFRelease(notification);
			Thread.Sleep(200);
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
		}
	}

	internal void LoadTimeZoneOffset()
	{
		// The reported offset in seconds; Common.GetDigit keeps its minus sign west of UTC.
		timeZoneOffset = Convert.ToInt32(Common.GetDigit(string.Concat(GetDeviceValue(DeviceInfoKey.TimeZoneOffsetFromUTC))));
	}

	/// <summary>
	/// Runs the connection handshake in order: connect, device info, host version checks, pairing,
	/// session, time zone, AFC, iPhonePath and the notification service. connectError holds the
	/// code that stopped the sequence, or kAMDSuccess. The method returns true only when the ready
	/// state was reached. Every exit that reaches the end clears the session flag and drops the
	/// connection, while opened service sockets and AFC handles stay open.
	/// </summary>
	internal bool InitializeConnection()
	{
		bool retried = false;
		bool result = false;
		kAMDError error = kAMDError.kAMDUndefinedError;
		try
		{
			bool ready = false;
			while (true)
			{
				connectError = kAMDError.kAMDSuccess;
				error = Connect();
				if (error != kAMDError.kAMDSuccess)
				{
					connectError = error;
					return result;
				}
				// The session is marked started before any session exists. This makes the
				// GetDeviceValue calls in LoadDeviceInfo read over the bare connection without
				// opening a session of their own.
				isSessionStarted = true;
				LoadDeviceInfo();
				if (IsHostVersionTooLow())
				{
					connectError = kAMDError.kAMDiTunesVersionTooLow;
					return result;
				}
				CheckHostVersion();
				// Pairing is created only when validation fails. If pairing also fails, the loop
				// ends with ready still false.
				error = (kAMDError)MobileDevice.AMDeviceValidatePairing(deviceRef);
				if (error != kAMDError.kAMDSuccess)
				{
					if (usePairWithOptions)
					{
						Dictionary<object, object> pairOptions = new Dictionary<object, object>();
						pairOptions.Add(StringTable.Get(155458), true);
						nint options = CoreFoundation.CFTypeFromManagedType(pairOptions);
						error = (kAMDError)MobileDevice.AMDevicePairWithOptions(deviceRef, options);
					}
					else
					{
						error = (kAMDError)MobileDevice.AMDevicePair(deviceRef);
					}
					if (error != kAMDError.kAMDSuccess)
					{
						connectError = error;
						break;
					}
				}
				// The flag is reset so that StartSession really opens a session.
				// LoadTimeZoneOffset and StartAfcService then find it open and reuse it.
				isSessionStarted = false;
				error = StartSession(false);
				if (error != kAMDError.kAMDSuccess)
				{
					connectError = error;
					break;
				}
				LoadTimeZoneOffset();
				StartAfcService();
				// Built after StartAfcService. The last argument is whether the lower-cased
				// product type contains a table string.
				devicePath = new iPhonePath(this, VersionNumber, jailbroken, productType.ToLower().Contains(StringTable.Get(97584)));
				// If the first pass ends without an AFC socket, the session and connection are
				// closed, the code waits one second and reruns the whole sequence. The second pass
				// is accepted even if AFC failed again.
				if (afcSocket > 0 || retried)
				{
					ready = true;
					break;
				}
				retried = true;
				StopSession();
				Disconnect();
				Utility.WaitSeconds(1.0, StringTable.Get(439538));
			}
			if (ready)
			{
				// Started while the session is still open, so StartService reuses it instead of
				// opening its own.
				StartService(StringTable.Get(155504), ref notificationSocket, false);
				isConnected = true;
				result = true;
				StopSession();
			}
			// Reached after success and after the pairing or session failures that break out of
			// the loop.
			isSessionStarted = false;
			Disconnect();
			// defaultAfcHandle keeps a jailbreak AFC handle when one was set. Otherwise it takes
			// the regular AFC handle, which is zero if AFC never opened.
			if (defaultAfcHandle == IntPtr.Zero)
			{
				defaultAfcHandle = mobileAfcHandle;
			}
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(155748));
		}
		return result;
	}

	/// <summary>
	/// Under afcLock, invalidates the auxiliary handle and forgets it; any exception is ignored.
	/// </summary>
	private void CloseAuxiliaryAfcConnection()
	{
		try
		{
			lock (afcLock)
			{
				if (auxiliaryAfcHandle != IntPtr.Zero)
				{
					MobileDevice.AFCConnectionInvalidate(auxiliaryAfcHandle);
					auxiliaryAfcHandle = IntPtr.Zero;
				}
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Closes the AFC handle and sets the caller's variable to zero even if closing throws. With
	/// blnInclude, the afcConnections entry whose value is this handle is removed; a match on
	/// socket key 0 is treated as not found.
	/// </summary>
	public void CloseAFCConnection(ref nint afcHandle, bool blnInclude)
	{
		if (afcHandle == IntPtr.Zero)
		{
			return;
		}
		try
		{
			MobileDevice.AFCConnectionClose(afcHandle);
			if (blnInclude)
			{
				int socket = 0;
				foreach (KeyValuePair<int, nint> pair in afcConnections)
				{
					if (pair.Value == afcHandle)
					{
						socket = pair.Key;
						break;
					}
				}
				if (socket > 0)
				{
					afcConnections.Remove(socket);
				}
			}
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(155116));
		}
		afcHandle = IntPtr.Zero;
	}

	/// <summary>
	/// Does nothing unless IsConnected. It closes the auxiliary handle, then each registered AFC
	/// handle with its socket, the house-arrest connections and the notification and springboard
	/// services. After that it ends the session and connection, and finally closes any socket still
	/// in serviceConnections. It returns false only if an exception escapes these steps.
	/// </summary>
	public bool DisconnectFromPhone()
	{
		try
		{
			if (IsConnected)
			{
				CloseAuxiliaryAfcConnection();
				foreach (KeyValuePair<int, nint> pair in afcConnections)
				{
					nint handle = pair.Value;
					int socket = pair.Key;
					// blnInclude is false because removing from afcConnections during this
					// enumeration would throw. The handle and socket are copied into locals so the
					// by-ref zeroing touches only the copies.
					CloseAFCConnection(ref handle, false);
					CloseService(ref socket);
				}
				foreach (HouseArrestConnection connection in houseArrestConnections.Values)
				{
					// The handle and socket fields are passed by ref, so they are zeroed in place
					// on each house-arrest connection.
					CloseAFCConnection(ref connection.AfcHandle, false);
					CloseService(ref connection.Socket);
				}
				if (fileSharingPackages != null)
				{
					fileSharingPackages.Clear();
					fileSharingPackages = null;
				}
				CloseService(ref notificationSocket);
				CloseService(ref springboardSocket);
				StopSession();
				Disconnect();
				// Keys are copied first because CloseService removes entries from
				// serviceConnections while it runs.
				List<int> sockets = new List<int>();
				foreach (int key in serviceConnections.Keys)
				{
					sockets.Add(key);
				}
				foreach (int key in sockets)
				{
					int socket = key;
					CloseService(ref socket);
				}
				try
				{
					if (deviceRef != IntPtr.Zero && !skipDeviceRelease)
					{
						MobileDevice.AMDeviceRelease(deviceRef);
					}
				}
				catch (Exception ex)
				{
					Common.LogException(ex.ToString(), StringTable.Get(155780));
				}
				isConnected = false;
			}
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Each flag is on when the host version string from the table is at least the version its
	/// feature needs. The Version constructor throws if a table string is not a valid version, and
	/// that exception reaches the constructor's caller.
	/// </summary>
	private void InitializeFeatureFlags()
	{
		Version hostVersion = new Version(StringTable.Get(153970));
		Version fileInfoVersion = new Version(StringTable.Get(153992));
		Version secureServiceVersion = new Version(StringTable.Get(154016));
		Version pairOptionsVersion = new Version(StringTable.Get(154038));
		Version releaseVersion = new Version(StringTable.Get(153970));
		useFileInfoOpen = hostVersion >= fileInfoVersion;
		useSecureServiceConnection = hostVersion >= secureServiceVersion;
		usePairWithOptions = hostVersion >= pairOptionsVersion;
		skipDeviceRelease = hostVersion >= releaseVersion;
	}

	public iPhonePath iPath
	{
		get
		{
			return devicePath;
		}
	}

	public string[] GetFiles(string strPath)
	{
		return GetFiles(defaultAfcHandle, strPath);
	}

	/// <summary>
	/// The ByAFC listing and query methods that call mobileAfcHandle directly pass the path
	/// unchanged. FileSizeByAFC and several others instead reroute through the default handle on
	/// jailbroken devices.
	/// </summary>
	public string[] GetFilesByAFC(string strPath)
	{
		return GetFiles(mobileAfcHandle, strPath);
	}

	public string[] GetFiles(nint afcHandle, string strPath)
	{
		return GetFiles(afcHandle, strPath, includeDirectory: false);
	}

	public string[] GetFiles(string strPath, bool includeDirectory)
	{
		return GetFiles(defaultAfcHandle, strPath, includeDirectory);
	}

	public string[] GetFilesByAFC(string strPath, bool includeDirectory)
	{
		return GetFiles(mobileAfcHandle, strPath, includeDirectory);
	}

	/// <summary>
	/// Lists the names under strPath. It throws when not connected and returns an empty array when
	/// the directory cannot be opened. Without includeDirectory, each entry is joined to strPath
	/// and checked with IsDirectory, one extra device round trip per entry, and only
	/// non-directories are kept; with it, every name is kept.
	/// </summary>
	public string[] GetFiles(nint afcHandle, string strPath, bool includeDirectory)
	{
		if (!IsConnected)
		{
			throw new Exception(StringTable.Get(158436));
		}
		nint directory = default(nint);
		nint dirlist = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
		if (MobileDevice.AFCDirectoryOpen(afcHandle, dirlist, ref directory) != 0)
		{
			return new string[0];
		}
		string name = null;
		ArrayList names = new ArrayList();
		do
		{
			MobileDevice.AFCDirectoryRead(afcHandle, directory, ref name);
			// Names that match either of the two excluded table strings are skipped. continue
			// jumps to the while test, so the null name that ends the listing also ends the loop.
			if (name == null || !(name != StringTable.Get(4726)) || !(name != StringTable.Get(156098)))
			{
				continue;
			}
			if (!includeDirectory)
			{
				string path = string.Empty;
				// One of two format strings joins parent and name; the choice depends on whether
				// strPath already ends in '/'.
				path = ((strPath.LastIndexOf('/') != strPath.Length - 1) ? string.Format(StringTable.Get(158484), strPath, name) : string.Format(StringTable.Get(47970), strPath, name));
				if (!IsDirectory(afcHandle, path))
				{
					names.Add(name);
				}
			}
			else
			{
				names.Add(name);
			}
		}
		while (name != null);
		MobileDevice.AFCDirectoryClose(afcHandle, directory);
		return (string[])names.ToArray(typeof(string));
	}

	/// <summary>
	/// blnOperation routes to the Operation variant; the other overloads with this flag dispatch
	/// the same way.
	/// </summary>
	public string[] GetFiles(nint afcHandle, string strPath, bool includeDirectory, bool blnOperation)
	{
		if (blnOperation)
		{
			return OperationGetFiles(afcHandle, strPath, includeDirectory);
		}
		return GetFiles(afcHandle, strPath, includeDirectory);
	}

	public long FileSize(string strPath)
	{
		return FileSize(defaultAfcHandle, strPath);
	}

	/// <summary>
	/// On a jailbroken device the path goes through defaultAfcHandle with a table prefix prepended.
	/// Otherwise it goes through mobileAfcHandle unchanged. The ByAFC rename, delete and
	/// HasDirectories methods route the same way.
	/// </summary>
	public long FileSizeByAFC(string strPath)
	{
		if (jailbroken)
		{
			return FileSize(defaultAfcHandle, StringTable.Get(137916) + strPath);
		}
		return FileSize(mobileAfcHandle, strPath);
	}

	/// <summary>
	/// Returns -1 when AFC gives no info for the path, and 0 when the info has no size key. The
	/// size text is parsed with long.Parse, which throws on a malformed value, and nothing here
	/// catches it.
	/// </summary>
	public long FileSize(nint afcHandle, string strPath)
	{
		long result = 0L;
		nint info = IntPtr.Zero;
		uint infoSize = 0u;
		uint offset = 0u;
		string key = string.Empty;
		string value = string.Empty;
		if (useFileInfoOpen)
		{
			nint path = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
			if (MobileDevice.AFCFileInfoOpen(afcHandle, path, ref info) != 0)
			{
				return -1L;
			}
			// AFCKeyValueRead yields one pair per call; a null or empty key marks the end.
			while (true)
			{
				nint keyPtr = IntPtr.Zero;
				nint valuePtr = IntPtr.Zero;
				MobileDevice.AFCKeyValueRead(info, ref keyPtr, ref valuePtr);
				key = Marshal.PtrToStringAnsi(keyPtr);
				value = Marshal.PtrToStringAnsi(valuePtr);
				if (key == null || key.Length == 0)
				{
					break;
				}
				if (key == StringTable.Get(158502))
				{
					result = long.Parse(value);
				}
			}
			MobileDevice.AFCKeyValueClose(info);
		}
		else
		{
			nint path = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
			if (MobileDevice.AFCGetFileInfo(afcHandle, path, ref info, ref infoSize) != 0)
			{
				return -1L;
			}
			offset = 0u;
			// The buffer holds alternating NUL-terminated key and value strings. Example with
			// pairs a=1 and b=22 in 9 bytes: offsets go 0 to 2 after "a", 4 after "1", 6 after
			// "b", and 9 after "22", which equals infoSize and ends the loop.
			while (offset < infoSize)
			{
				key = Marshal.PtrToStringAnsi(Common.CreateIntPtr(info, offset));
				offset += (uint)(key.Length + 1);
				value = Marshal.PtrToStringAnsi(Common.CreateIntPtr(info, offset));
				offset += (uint)(value.Length + 1);
				if (key != null && key == StringTable.Get(158502))
				{
					result = long.Parse(value);
				}
			}
		}
		return result;
	}

	public long FileSize(nint afcHandle, string strPath, bool blnOperation)
	{
		if (blnOperation)
		{
			return OperationFileSize(afcHandle, strPath);
		}
		return FileSize(afcHandle, strPath);
	}

	/// <summary>
	/// Tries the regular AFC handle with the plain path first, then the default handle with the
	/// prefix.
	/// </summary>
	public bool CreateFileByAFC(string strPath)
	{
		return CreateFile(mobileAfcHandle, strPath) || CreateFile(defaultAfcHandle, StringTable.Get(137916) + strPath);
	}

	/// <summary>
	/// Creates or truncates the file by opening it for writing and writing zero bytes. If any step
	/// throws, an opened file is closed and deleted, and false is returned.
	/// </summary>
	public bool CreateFile(nint afcHandle, string strPath)
	{
		iPhoneFile phoneFile = null;
		bool result = false;
		try
		{
			phoneFile = iPhoneFile.OpenWrite(this, afcHandle, strPath);
			phoneFile.Write(null, 0, 0);
			phoneFile.Close();
			result = true;
		}
		catch (Exception)
		{
			if (phoneFile != null)
			{
				phoneFile.Close();
				DeleteFile(afcHandle, strPath);
			}
		}
		return result;
	}

	/// <summary>
	/// Writes one zero byte at offset lngSize, so the file grows to lngSize + 1 bytes; for example,
	/// 1000 gives 1001. After a three-second wait, DeleteFileByClean removes it again. If the write
	/// fails, the partial file is deleted and false is returned.
	/// </summary>
	public bool CreateFileByClean(long lngSize)
	{
		iPhoneFile phoneFile = null;
		bool result = false;
		string file = iPath.GarbageCleanFolder + StringTable.Get(158520);
		try
		{
			phoneFile = iPhoneFile.OpenWrite(this, DefaultAfcHandle, file);
			phoneFile.Seek(lngSize, SeekOrigin.Begin);
			phoneFile.WriteByte(0);
			phoneFile.Close();
			result = true;
		}
		catch (Exception)
		{
			if (phoneFile != null)
			{
				phoneFile.Close();
				DeleteFile(DefaultAfcHandle, file);
			}
		}
		if (result)
		{
			Utility.WaitSeconds(3.0, StringTable.Get(439596));
			DeleteFileByClean();
		}
		return result;
	}

	/// <summary>
	/// Removes the file that CreateFileByClean writes, if it exists; errors are logged.
	/// </summary>
	public void DeleteFileByClean()
	{
		string filePath = iPath.GarbageCleanFolder + StringTable.Get(158520);
		if (!Exists(DefaultAfcHandle, filePath))
		{
			return;
		}
		try
		{
			nint strPath = CoreFoundation.StringToHeap(filePath, Encoding.UTF8);
			MobileDevice.AFCRemovePath(DefaultAfcHandle, strPath);
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(158542));
		}
	}

	public bool CreateDirectoryByAFC(string strPath)
	{
		return CreateDirectory(mobileAfcHandle, strPath) || CreateDirectory(defaultAfcHandle, StringTable.Get(137916) + strPath);
	}

	public bool CreateDirectory(string strPath)
	{
		return CreateDirectory(defaultAfcHandle, strPath);
	}

	/// <summary>
	/// True only when AFCDirectoryCreate returns 0; the parent must already exist for a single
	/// call, which is why CheckFolder builds paths level by level.
	/// </summary>
	public bool CreateDirectory(nint afcHandle, string strPath)
	{
		nint dir = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
		return MobileDevice.AFCDirectoryCreate(afcHandle, dir) == 0;
	}

	public bool CreateDirectory(nint afcHandle, string strPath, bool blnOperation)
	{
		if (blnOperation)
		{
			return OperationCreateDirectory(afcHandle, strPath);
		}
		return CreateDirectory(afcHandle, strPath);
	}

	public string[] GetDirectories(string path)
	{
		return GetDirectories(defaultAfcHandle, path);
	}

	/// <summary>
	/// Works like GetFiles but keeps only the entries that IsDirectory confirms.
	/// </summary>
	public string[] GetDirectories(nint afcHandle, string strPath)
	{
		if (!IsConnected)
		{
			throw new Exception(StringTable.Get(158436));
		}
		nint directory = default(nint);
		nint pathPtr = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
		if (MobileDevice.AFCDirectoryOpen(afcHandle, pathPtr, ref directory) != 0)
		{
			return new string[0];
		}
		string name = null;
		ArrayList names = new ArrayList();
		do
		{
			MobileDevice.AFCDirectoryRead(afcHandle, directory, ref name);
			if (name == null || !(name != StringTable.Get(4726)) || !(name != StringTable.Get(156098)))
			{
				continue;
			}
			string path = string.Empty;
			path = ((strPath.LastIndexOf('/') != strPath.Length - 1) ? string.Format(StringTable.Get(158484), strPath, name) : string.Format(StringTable.Get(47970), strPath, name));
			if (IsDirectory(afcHandle, path))
			{
				names.Add(name);
			}
		}
		while (name != null);
		MobileDevice.AFCDirectoryClose(afcHandle, directory);
		return (string[])names.ToArray(typeof(string));
	}

	public string[] GetDirectories(nint afcHandle, string strPath, bool blnOperation)
	{
		if (blnOperation)
		{
			return OperationGetDirectories(afcHandle, strPath);
		}
		return GetDirectories(afcHandle, strPath);
	}

	public bool HasDirectories(string strPath, params string[] args)
	{
		return HasDirectories(defaultAfcHandle, strPath, args);
	}

	public bool HasDirectoriesByAFC(string strPath, params string[] args)
	{
		if (jailbroken)
		{
			return HasDirectories(defaultAfcHandle, StringTable.Get(137916) + strPath, args);
		}
		return HasDirectories(mobileAfcHandle, strPath, args);
	}

	/// <summary>
	/// True as soon as one subdirectory is found whose trimmed, lower-cased name matches none of
	/// args. Example with args {"Backup"}: the entry "backup" sets result true and then back to
	/// false, so the scan continues; the entry "Docs" leaves it true and stops the scan. Being
	/// disconnected or failing to open the directory gives false.
	/// </summary>
	public bool HasDirectories(nint afcHandle, string strPath, params string[] args)
	{
		if (!IsConnected)
		{
			return false;
		}
		nint directory = default(nint);
		nint pathPtr = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
		if (MobileDevice.AFCDirectoryOpen(afcHandle, pathPtr, ref directory) != 0)
		{
			return false;
		}
		bool result = false;
		string name = null;
		do
		{
			MobileDevice.AFCDirectoryRead(afcHandle, directory, ref name);
			if (name == null || !(name != StringTable.Get(4726)) || !(name != StringTable.Get(156098)))
			{
				continue;
			}
			string path = string.Empty;
			path = ((strPath.LastIndexOf('/') != strPath.Length - 1) ? string.Format(StringTable.Get(158484), strPath, name) : string.Format(StringTable.Get(47970), strPath, name));
			if (!IsDirectory(afcHandle, path))
			{
				continue;
			}
			result = true;
			foreach (string excluded in args)
			{
				if (name.Trim().ToLower() == excluded.Trim().ToLower())
				{
					result = false;
				}
			}
			if (result)
			{
				break;
			}
		}
		while (name != null);
		MobileDevice.AFCDirectoryClose(afcHandle, directory);
		return result;
	}

	public bool HasDirectories(nint afcHandle, string strPath, bool blnOperation, params string[] args)
	{
		if (blnOperation)
		{
			return OperationHasDirectories(afcHandle, strPath, args);
		}
		return HasDirectories(afcHandle, strPath, args);
	}

	public bool Rename(string sourceName, string destName)
	{
		return Rename(defaultAfcHandle, sourceName, destName);
	}

	public bool RenameByAFC(string sourceName, string destName)
	{
		if (jailbroken)
		{
			return Rename(defaultAfcHandle, StringTable.Get(137916) + sourceName, StringTable.Get(137916) + destName);
		}
		return Rename(mobileAfcHandle, sourceName, destName);
	}

	/// <summary>
	/// True only when AFCRenamePath returns 0.
	/// </summary>
	public bool Rename(nint afcHandle, string sourceName, string destName)
	{
		nint strPath = CoreFoundation.StringToHeap(sourceName, Encoding.UTF8);
		nint strPath2 = CoreFoundation.StringToHeap(destName, Encoding.UTF8);
		return MobileDevice.AFCRenamePath(afcHandle, strPath, strPath2) == 0;
	}

	public bool Rename(nint afcHandle, string sourceName, string destName, bool blnOperation)
	{
		if (blnOperation)
		{
			return OperationRename(afcHandle, sourceName, destName);
		}
		return Rename(afcHandle, sourceName, destName);
	}

	public bool ExistsByAFC(string strPath)
	{
		return Exists(mobileAfcHandle, strPath);
	}

	public bool Exists(string strPath)
	{
		return Exists(defaultAfcHandle, strPath);
	}

	/// <summary>
	/// A path exists when AFC returns info for it. The result is false when not connected, when no
	/// info comes back, or when an exception is logged.
	/// </summary>
	public bool Exists(nint afcHandle, string strPath)
	{
		bool result = false;
		nint pathPtr = IntPtr.Zero;
		nint info = IntPtr.Zero;
		try
		{
			if (!IsConnected)
			{
				return result;
			}
			uint infoSize = 0u;
			pathPtr = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
			if (useFileInfoOpen)
			{
				if (MobileDevice.AFCFileInfoOpen(afcHandle, pathPtr, ref info) == 0)
				{
					result = true;
					MobileDevice.AFCKeyValueClose(info);
				}
			}
			else if (MobileDevice.AFCGetFileInfo(afcHandle, pathPtr, ref info, ref infoSize) == 0)
			{
				result = true;
			}
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(158592));
		}
		return result;
	}

	public bool Exists(nint afcHandle, string strPath, bool blnOperation)
	{
		if (blnOperation)
		{
			return OperationExists(afcHandle, strPath);
		}
		return Exists(afcHandle, strPath);
	}

	public iPhoneFileInfo GetFileInfo(string strPath)
	{
		return GetFileInfo(defaultAfcHandle, strPath);
	}

	/// <summary>
	/// Calls IsDirectory only for the iPhoneFileInfo it fills. The result is null when not
	/// connected or when AFC gave no info.
	/// </summary>
	public iPhoneFileInfo GetFileInfo(nint afcHandle, string strPath)
	{
		iPhoneFileInfo fileInfo = null;
		IsDirectory(afcHandle, strPath, ref fileInfo);
		return fileInfo;
	}

	public iPhoneFileInfo GetFileInfo(nint afcHandle, string strPath, bool blnOperation)
	{
		if (blnOperation)
		{
			return OperationGetFileInfo(afcHandle, strPath);
		}
		return GetFileInfo(afcHandle, strPath);
	}

	public bool IsDirectory(string strPath)
	{
		iPhoneFileInfo fileInfo = null;
		return IsDirectory(strPath, ref fileInfo);
	}

	public bool IsDirectoryByAFC(string strPath)
	{
		iPhoneFileInfo fileInfo = null;
		return IsDirectory(mobileAfcHandle, strPath, ref fileInfo);
	}

	public bool IsDirectory(nint afcHandle, string strPath)
	{
		iPhoneFileInfo fileInfo = null;
		return IsDirectory(afcHandle, strPath, ref fileInfo);
	}

	public bool IsDirectory(string strPath, ref iPhoneFileInfo fileInfo)
	{
		return IsDirectory(defaultAfcHandle, strPath, ref fileInfo);
	}

	public bool IsDirectoryByAFC(string strPath, ref iPhoneFileInfo fileInfo)
	{
		return IsDirectory(mobileAfcHandle, strPath, ref fileInfo);
	}

	/// <summary>
	/// Reads the AFC info for the path and joins every key/value pair into infoText with the table
	/// separators. The type key decides: one value means a directory, a second value counts as one
	/// only if AFCDirectoryOpen succeeds on the path, and any other value does not. fileInfo is set
	/// only when info was obtained; being disconnected or a failed query returns false and leaves
	/// fileInfo unchanged.
	/// </summary>
	public bool IsDirectory(nint afcHandle, string strPath, ref iPhoneFileInfo fileInfo)
	{
		if (!IsConnected)
		{
			return false;
		}
		bool result = false;
		string infoText = "";
		nint pathPtr = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
		nint info = IntPtr.Zero;
		string key = string.Empty;
		string value = string.Empty;
		if (useFileInfoOpen)
		{
			if (MobileDevice.AFCFileInfoOpen(afcHandle, pathPtr, ref info) != 0)
			{
				return result;
			}
			while (true)
			{
				nint keyPtr = IntPtr.Zero;
				nint valuePtr = IntPtr.Zero;
				MobileDevice.AFCKeyValueRead(info, ref keyPtr, ref valuePtr);
				key = Marshal.PtrToStringAnsi(keyPtr);
				value = Marshal.PtrToStringAnsi(valuePtr);
				if (string.IsNullOrEmpty(key))
				{
					break;
				}
				infoText = infoText + key + StringTable.Get(158634) + value + StringTable.Get(20584);
				if (key == StringTable.Get(158640))
				{
					if (value == StringTable.Get(158658))
					{
						result = true;
					}
					else if (value == StringTable.Get(158676))
					{
						// For this type value, opening the path as a directory is the test; the
						// handle is closed at once.
						nint directory = default(nint);
						if (MobileDevice.AFCDirectoryOpen(afcHandle, pathPtr, ref directory) == 0)
						{
							result = true;
							MobileDevice.AFCDirectoryClose(afcHandle, directory);
						}
						else
						{
							result = false;
						}
					}
					else
					{
						result = false;
					}
				}
			}
			MobileDevice.AFCKeyValueClose(info);
		}
		else
		{
			uint infoSize = 0u;
			uint offset = 0u;
			if (MobileDevice.AFCGetFileInfo(afcHandle, pathPtr, ref info, ref infoSize) != 0)
			{
				return result;
			}
			offset = 0u;
			while (offset < infoSize)
			{
				key = Marshal.PtrToStringAnsi(Common.CreateIntPtr(info, offset));
				offset += (uint)(key.Length + 1);
				value = Marshal.PtrToStringAnsi(Common.CreateIntPtr(info, offset));
				offset += (uint)(value.Length + 1);
				infoText = infoText + key + StringTable.Get(158634) + value + StringTable.Get(20584);
				if (key == StringTable.Get(158640))
				{
					if (value == StringTable.Get(158658))
					{
						result = true;
					}
					else if (value == StringTable.Get(158676))
					{
						nint directory = default(nint);
						if (MobileDevice.AFCDirectoryOpen(afcHandle, pathPtr, ref directory) == 0)
						{
							result = true;
							MobileDevice.AFCDirectoryClose(afcHandle, directory);
						}
						else
						{
							result = false;
						}
					}
					else
					{
						result = false;
					}
				}
			}
		}
		fileInfo = new iPhoneFileInfo(infoText, result, timeZoneOffset, strPath);
		return result;
	}

	public bool IsDirectory(nint afcHandle, string strPath, ref iPhoneFileInfo fileInfo, bool blnOperation)
	{
		if (blnOperation)
		{
			return OperationIsDirectory(afcHandle, strPath, ref fileInfo);
		}
		return IsDirectory(afcHandle, strPath, ref fileInfo);
	}

	private bool DeleteDirectoryRecursive(string strPath)
	{
		return DeleteDirectoryRecursive(defaultAfcHandle, strPath);
	}

	private bool DeleteDirectoryRecursive(nint afcHandle, string strPath)
	{
		return DeleteDirectoryRecursive(afcHandle, strPath, null);
	}

	/// <summary>
	/// Lists the whole directory before deleting anything, then removes the files, recurses into
	/// subdirectories and finally removes the directory itself. The callback is asked before each
	/// file and before the directory. Setting Cancel returns false, which every outer level passes
	/// on. The one FileDeleteEventArgs object is reused, so FilePath and IsDirectory are
	/// overwritten for each callback.
	/// </summary>
	private bool DeleteDirectoryRecursive(nint afcHandle, string strPath, FileDeleteHandler callback)
	{
		if (!IsConnected)
		{
			return false;
		}
		nint directory = default(nint);
		nint pathPtr = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
		if (MobileDevice.AFCDirectoryOpen(afcHandle, pathPtr, ref directory) != 0)
		{
			return false;
		}
		string name = null;
		List<string> directories = new List<string>();
		List<string> files = new List<string>();
		FileDeleteEventArgs fileDeleteEventArgs = new FileDeleteEventArgs(strPath);
		do
		{
			if (!IsConnected)
			{
				return false;
			}
			MobileDevice.AFCDirectoryRead(afcHandle, directory, ref name);
			if (name == null || !(name != StringTable.Get(4726)) || !(name != StringTable.Get(156098)))
			{
				continue;
			}
			string fullPath = string.Empty;
			fullPath = ((strPath.LastIndexOf('/') != strPath.Length - 1) ? string.Format(StringTable.Get(158484), strPath, name) : string.Format(StringTable.Get(47970), strPath, name));
			if (IsDirectory(afcHandle, fullPath))
			{
				directories.Add(fullPath);
			}
			else
			{
				files.Add(fullPath);
			}
		}
		while (name != null);
		MobileDevice.AFCDirectoryClose(afcHandle, directory);
		foreach (string file in files)
		{
			if (callback != null)
			{
				fileDeleteEventArgs.FilePath = file;
				fileDeleteEventArgs.IsDirectory = false;
				callback(fileDeleteEventArgs);
				if (fileDeleteEventArgs.Cancel)
				{
					return false;
				}
			}
			// DeleteFile checks existence first and logs exceptions rather than throwing, so a
			// file that cannot be removed does not stop the walk.
			DeleteFile(afcHandle, file);
		}
		foreach (string subDirectory in directories)
		{
			if (!DeleteDirectoryRecursive(afcHandle, subDirectory, callback))
			{
				return false;
			}
		}
		if (callback != null)
		{
			fileDeleteEventArgs.FilePath = strPath;
			fileDeleteEventArgs.IsDirectory = true;
			callback(fileDeleteEventArgs);
			if (fileDeleteEventArgs.Cancel)
			{
				return false;
			}
		}
		DeleteDirectory(afcHandle, strPath);
		return true;
	}

	public void DeleteDirectoryByAFC(string strPath)
	{
		DeleteDirectoryByAFC(strPath, recursive: true, null);
	}

	public void DeleteDirectoryByAFC(string strPath, bool recursive)
	{
		DeleteDirectoryByAFC(strPath, recursive, null);
	}

	/// <summary>
	/// The recursive argument is passed on: without it only the directory itself is removed.
	/// </summary>
	public void DeleteDirectoryByAFC(string strPath, bool recursive, FileDeleteHandler callback)
	{
		if (jailbroken)
		{
			DeleteDirectory(defaultAfcHandle, StringTable.Get(137916) + strPath, recursive, callback);
		}
		else
		{
			DeleteDirectory(mobileAfcHandle, strPath, recursive, callback);
		}
	}

	public void DeleteDirectory(string strPath)
	{
		DeleteDirectory(defaultAfcHandle, strPath);
	}

	/// <summary>
	/// Issues AFCRemovePath only when IsDirectory confirms the path, without touching its contents;
	/// exceptions are logged.
	/// </summary>
	public void DeleteDirectory(nint afcHandle, string strPath)
	{
		if (!IsDirectory(afcHandle, strPath))
		{
			return;
		}
		try
		{
			nint strPath2 = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
			MobileDevice.AFCRemovePath(afcHandle, strPath2);
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(158694));
		}
	}

	public void DeleteDirectory(string strPath, bool recursive)
	{
		DeleteDirectory(defaultAfcHandle, strPath, recursive, null);
	}

	public void DeleteDirectory(nint afcHandle, string strPath, bool recursive)
	{
		DeleteDirectory(afcHandle, strPath, recursive, null);
	}

	/// <summary>
	/// With recursive set, the walk runs only when the path is a directory; any other path is left
	/// alone.
	/// </summary>
	public void DeleteDirectory(nint afcHandle, string strPath, bool recursive, FileDeleteHandler callback)
	{
		if (!recursive)
		{
			DeleteDirectory(afcHandle, strPath);
		}
		else if (IsDirectory(afcHandle, strPath))
		{
			DeleteDirectoryRecursive(afcHandle, strPath, callback);
		}
	}

	public void DeleteDirectory(nint afcHandle, string strPath, bool recursive, FileDeleteHandler callback, bool blnOperation)
	{
		if (blnOperation)
		{
			OperationDeleteDirectory(afcHandle, strPath, recursive, callback);
		}
		else
		{
			DeleteDirectory(afcHandle, strPath, recursive, callback);
		}
	}

	public void DeleteFileByAFC(string strPath)
	{
		if (jailbroken)
		{
			DeleteFile(defaultAfcHandle, StringTable.Get(137916) + strPath);
		}
		else
		{
			DeleteFile(mobileAfcHandle, strPath);
		}
	}

	public void DeleteFile(string strPath)
	{
		DeleteFile(defaultAfcHandle, strPath);
	}

	/// <summary>
	/// Skips paths that do not exist; exceptions from AFCRemovePath are logged.
	/// </summary>
	public void DeleteFile(nint afcHandle, string strPath)
	{
		if (!Exists(afcHandle, strPath))
		{
			return;
		}
		try
		{
			nint strPath2 = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
			MobileDevice.AFCRemovePath(afcHandle, strPath2);
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(158542));
		}
	}

	public void DeleteFile(nint afcHandle, string strPath, bool blnOperation)
	{
		if (blnOperation)
		{
			OperationDeleteFile(afcHandle, strPath);
		}
		else
		{
			DeleteFile(afcHandle, strPath);
		}
	}

	public void CheckFolderByAFC(string strFolder)
	{
		CheckFolder(strFolder, mobileAfcHandle);
	}

	public void CheckFolder(string strFolder)
	{
		CheckFolder(strFolder, defaultAfcHandle);
	}

	/// <summary>
	/// Creates each missing ancestor in turn. The path is split on '/' with empty parts dropped,
	/// then rebuilt by putting the table separator before each part. Example: "x//y/" gives the
	/// parts x and y, so checks run on separator+x and then on separator+x+separator+y. Creation
	/// failures are not reported.
	/// </summary>
	public void CheckFolder(string strFolder, nint hAFC)
	{
		if (Exists(hAFC, strFolder))
		{
			return;
		}
		string[] parts = strFolder.Split(new char[1] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		string currentPath = "";
		foreach (string part in parts)
		{
			currentPath = currentPath + StringTable.Get(22786) + part;
			if (!Exists(hAFC, currentPath))
			{
				CreateDirectory(hAFC, currentPath);
			}
		}
	}

	/// <summary>
	/// Removes every occurrence of two table strings, one of which is the prefix the ByAFC methods
	/// prepend on jailbroken devices.
	/// </summary>
	public string FormatToMobilePath(string strPath)
	{
		return strPath.Replace(StringTable.Get(158754), "").Replace(StringTable.Get(137916), "");
	}

	/// <summary>
	/// Trims trailing '/' and cuts at the last occurrence of the first separator string, or of the
	/// second when the first is absent. It returns an empty string when neither occurs. Example: in
	/// a 9-character path whose last separator is at index 4, characters 0 to 3 are returned.
	/// </summary>
	public string GetDirectoryName(string strPath)
	{
		strPath = strPath.TrimEnd('/');
		int index = strPath.LastIndexOf(StringTable.Get(22786));
		if (index < 0)
		{
			index = strPath.LastIndexOf(StringTable.Get(33082));
		}
		if (index >= 0)
		{
			return strPath.Substring(0, index);
		}
		return string.Empty;
	}

	/// <summary>
	/// Uses the same search and returns everything after the separator, or an empty string when
	/// there is none. For the 9-character example it returns characters 5 to 8.
	/// </summary>
	public string GetFileName(string strPath)
	{
		strPath = strPath.TrimEnd('/');
		int index = strPath.LastIndexOf(StringTable.Get(22786));
		if (index < 0)
		{
			index = strPath.LastIndexOf(StringTable.Get(33082));
		}
		if (index >= 0)
		{
			return strPath.Substring(index + 1, strPath.Length - index - 1);
		}
		return string.Empty;
	}

	/// <summary>
	/// Cuts the name at the last occurrence of the marker string only when that occurrence is after
	/// the first character. A name whose only marker is at position 0 is returned whole, and a path
	/// without a separator gives an empty string.
	/// </summary>
	public string GetFileNameWithoutExtension(string strPath)
	{
		string result = string.Empty;
		strPath = strPath.TrimEnd('/'.ToString().ToCharArray());
		int index = strPath.LastIndexOf(StringTable.Get(22786));
		if (index < 0)
		{
			index = strPath.LastIndexOf(StringTable.Get(33082));
		}
		if (index >= 0)
		{
			result = strPath.Substring(index + 1, strPath.Length - index - 1);
			int dotIndex = result.LastIndexOf(StringTable.Get(4726));
			if (dotIndex > 0)
			{
				result = result.Substring(0, dotIndex);
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the text from the last marker occurrence to the end, marker included, under the same
	/// position rule; otherwise it returns an empty string.
	/// </summary>
	public string GetExtension(string strPath)
	{
		string result = string.Empty;
		strPath = strPath.TrimEnd('/'.ToString().ToCharArray());
		int index = strPath.LastIndexOf(StringTable.Get(22786));
		if (index < 0)
		{
			index = strPath.LastIndexOf(StringTable.Get(33082));
		}
		if (index >= 0)
		{
			string fileName = strPath.Substring(index + 1, strPath.Length - index - 1);
			int dotIndex = fileName.LastIndexOf(StringTable.Get(4726));
			if (dotIndex > 0)
			{
				result = fileName.Substring(dotIndex, fileName.Length - dotIndex);
			}
		}
		return result;
	}

	public string[] OperationGetFiles(nint afcHandle, string strPath)
	{
		return OperationGetFiles(afcHandle, strPath, includeDirectory: false);
	}

	public string[] OperationGetFiles(nint afcHandle, string strPath, bool includeDirectory)
	{
		List<string> files = new List<string>();
		nint path = IntPtr.Zero;
		try
		{
			path = CoreFoundation.StringToCFString(strPath);
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(159024));
		}
		finally
		{
			if (path != IntPtr.Zero)
			{
				CoreFoundation.CFRelease(path);
			}
		}
		return files.ToArray();
	}

	public long OperationFileSize(nint afcHandle, string strPath)
	{
		return 0L;
	}

	public bool OperationCreateDirectory(nint afcHandle, string strPath)
	{
		return true;
	}

	public string[] OperationGetDirectories(nint afcHandle, string strPath)
	{
		return (string[])new ArrayList().ToArray(typeof(string));
	}

	public bool OperationHasDirectories(nint afcHandle, string strPath, params string[] args)
	{
		return false;
	}

	/// <summary>
	/// Makes the same AFC call as Rename.
	/// </summary>
	public bool OperationRename(nint afcHandle, string sourceName, string destName)
	{
		nint strPath = CoreFoundation.StringToHeap(sourceName, Encoding.UTF8);
		nint strPath2 = CoreFoundation.StringToHeap(destName, Encoding.UTF8);
		return MobileDevice.AFCRenamePath(afcHandle, strPath, strPath2) == 0;
	}

	/// <summary>
	/// Works like Exists, but without the IsConnected check.
	/// </summary>
	public bool OperationExists(nint afcHandle, string strPath)
	{
		bool result = false;
		try
		{
			uint infoSize = 0u;
			nint info = IntPtr.Zero;
			nint strPath2 = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
			if (useFileInfoOpen)
			{
				if (MobileDevice.AFCFileInfoOpen(afcHandle, strPath2, ref info) == 0)
				{
					result = true;
					MobileDevice.AFCKeyValueClose(info);
				}
			}
			else if (MobileDevice.AFCGetFileInfo(afcHandle, strPath2, ref info, ref infoSize) == 0)
			{
				result = true;
			}
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(159062));
		}
		return result;
	}

	public iPhoneFileInfo OperationGetFileInfo(nint afcHandle, string strPath)
	{
		iPhoneFileInfo fileInfo = null;
		IsDirectory(afcHandle, strPath, ref fileInfo);
		return fileInfo;
	}

	public bool OperationIsDirectory(nint afcHandle, string strPath)
	{
		iPhoneFileInfo fileInfo = null;
		return OperationIsDirectory(afcHandle, strPath, ref fileInfo);
	}

	/// <summary>
	/// The key/value branch of IsDirectory, without the IsConnected check. When useFileInfoOpen is
	/// false no query is made, so the result is false and fileInfo gets an empty info text.
	/// </summary>
	public bool OperationIsDirectory(nint afcHandle, string strPath, ref iPhoneFileInfo fileInfo)
	{
		bool result = false;
		string infoText = "";
		nint pathPtr = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
		nint info = IntPtr.Zero;
		string key = string.Empty;
		string value = string.Empty;
		if (useFileInfoOpen)
		{
			if (MobileDevice.AFCFileInfoOpen(afcHandle, pathPtr, ref info) != 0)
			{
				return result;
			}
			while (true)
			{
				nint keyPtr = IntPtr.Zero;
				nint valuePtr = IntPtr.Zero;
				MobileDevice.AFCKeyValueRead(info, ref keyPtr, ref valuePtr);
				key = Marshal.PtrToStringAnsi(keyPtr);
				value = Marshal.PtrToStringAnsi(valuePtr);
				if (string.IsNullOrEmpty(key))
				{
					break;
				}
				infoText = infoText + key + StringTable.Get(158634) + value + StringTable.Get(20584);
				if (key == StringTable.Get(158640))
				{
					if (value == StringTable.Get(158658))
					{
						result = true;
					}
					else if (value == StringTable.Get(158676))
					{
						nint directory = default(nint);
						if (MobileDevice.AFCDirectoryOpen(afcHandle, pathPtr, ref directory) == 0)
						{
							result = true;
							MobileDevice.AFCDirectoryClose(afcHandle, directory);
						}
						else
						{
							result = false;
						}
					}
					else
					{
						result = false;
					}
				}
			}
			MobileDevice.AFCKeyValueClose(info);
		}
		fileInfo = new iPhoneFileInfo(infoText, result, timeZoneOffset, strPath);
		return result;
	}

	/// <summary>
	/// Same walk and callback rules as DeleteDirectoryRecursive. It recurses into itself and
	/// removes the directory through OperationDeleteDirectory, while entries are still classified
	/// with IsDirectory and removed with DeleteFile.
	/// </summary>
	private bool OperationDeleteDirectoryRecursive(nint afcHandle, string strPath, FileDeleteHandler callback)
	{
		if (!IsConnected)
		{
			return false;
		}
		nint directory = default(nint);
		nint pathPtr = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
		if (MobileDevice.AFCDirectoryOpen(afcHandle, pathPtr, ref directory) != 0)
		{
			return false;
		}
		string name = null;
		List<string> directories = new List<string>();
		List<string> files = new List<string>();
		FileDeleteEventArgs fileDeleteEventArgs = new FileDeleteEventArgs(strPath);
		do
		{
			if (!IsConnected)
			{
				return false;
			}
			MobileDevice.AFCDirectoryRead(afcHandle, directory, ref name);
			if (name == null || !(name != StringTable.Get(4726)) || !(name != StringTable.Get(156098)))
			{
				continue;
			}
			string fullPath = string.Empty;
			fullPath = ((strPath.LastIndexOf('/') != strPath.Length - 1) ? string.Format(StringTable.Get(158484), strPath, name) : string.Format(StringTable.Get(47970), strPath, name));
			if (IsDirectory(afcHandle, fullPath))
			{
				directories.Add(fullPath);
			}
			else
			{
				files.Add(fullPath);
			}
		}
		while (name != null);
		MobileDevice.AFCDirectoryClose(afcHandle, directory);
		foreach (string file in files)
		{
			if (callback != null)
			{
				fileDeleteEventArgs.FilePath = file;
				fileDeleteEventArgs.IsDirectory = false;
				callback(fileDeleteEventArgs);
				if (fileDeleteEventArgs.Cancel)
				{
					return false;
				}
			}
			DeleteFile(afcHandle, file);
		}
		foreach (string subDirectory in directories)
		{
			if (!OperationDeleteDirectoryRecursive(afcHandle, subDirectory, callback))
			{
				return false;
			}
		}
		if (callback != null)
		{
			fileDeleteEventArgs.FilePath = strPath;
			fileDeleteEventArgs.IsDirectory = true;
			callback(fileDeleteEventArgs);
			if (fileDeleteEventArgs.Cancel)
			{
				return false;
			}
		}
		OperationDeleteDirectory(afcHandle, strPath);
		return true;
	}

	/// <summary>
	/// Issues AFCRemovePath only when OperationIsDirectory confirms the path; exceptions are
	/// logged.
	/// </summary>
	public void OperationDeleteDirectory(nint afcHandle, string strPath)
	{
		if (!OperationIsDirectory(afcHandle, strPath))
		{
			return;
		}
		try
		{
			nint strPath2 = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
			MobileDevice.AFCRemovePath(afcHandle, strPath2);
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(159122));
		}
	}

	public void OperationDeleteDirectory(string strPath, bool recursive)
	{
		OperationDeleteDirectory(defaultAfcHandle, strPath, recursive, null);
	}

	public void OperationDeleteDirectory(nint afcHandle, string strPath, bool recursive)
	{
		OperationDeleteDirectory(afcHandle, strPath, recursive, null);
	}

	public void OperationDeleteDirectory(nint afcHandle, string strPath, bool recursive, FileDeleteHandler callback)
	{
	}

	/// <summary>
	/// Skips paths that OperationExists does not find; exceptions are logged.
	/// </summary>
	public void OperationDeleteFile(nint afcHandle, string strPath)
	{
		if (!OperationExists(afcHandle, strPath))
		{
			return;
		}
		try
		{
			nint strPath2 = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
			MobileDevice.AFCRemovePath(afcHandle, strPath2);
		}
		catch (Exception ex)
		{
			Common.LogException(ex.ToString(), StringTable.Get(158542));
		}
	}

	/// <summary>
	/// Same level-by-level build as CheckFolder, through OperationExists and
	/// OperationCreateDirectory.
	/// </summary>
	public void OperationCheckFolder(string strFolder, nint hAFC)
	{
		if (OperationExists(hAFC, strFolder))
		{
			return;
		}
		string[] parts = strFolder.Split(new char[1] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		string currentPath = "";
		foreach (string part in parts)
		{
			currentPath = currentPath + StringTable.Get(22786) + part;
			if (!OperationExists(hAFC, currentPath))
			{
				OperationCreateDirectory(hAFC, currentPath);
			}
		}
	}

	public bool OperationCopyToPhone(nint afcHandle, string fileOnPC, string fileOnPhone)
	{
		List<string> succeedListFile = null;
		return OperationCopyToPhone(afcHandle, fileOnPC, fileOnPhone, null, ref succeedListFile);
	}

	public bool OperationCopyToPhone(nint afcHandle, string fileOnPC, string fileOnPhone, DataTransferEventHandler progressCallback)
	{
		List<string> succeedListFile = null;
		return OperationCopyToPhone(afcHandle, fileOnPC, fileOnPhone, progressCallback, ref succeedListFile);
	}

	/// <summary>
	/// Starts the recursive upload with a fresh cancel flag that every level shares by reference.
	/// </summary>
	public bool OperationCopyToPhone(nint afcHandle, string fileOnPC, string fileOnPhone, DataTransferEventHandler progressCallback, ref List<string> succeedListFile)
	{
		bool cancel = false;
		return CopyToPhoneRecursive(afcHandle, fileOnPC, fileOnPhone, progressCallback, ref succeedListFile, ref cancel);
	}

	/// <summary>
	/// Copies a PC file or directory tree to the device. A phone path ending in the separator gets
	/// the PC name appended. Files stream through iPhoneFile in chunks of bufferSize + 1 bytes.
	/// Directories are created if missing, and their files and then subdirectories are copied into
	/// them. It returns false if any item failed, and once cancel is set, the remaining siblings at
	/// every level are skipped.
	/// </summary>
	private bool CopyToPhoneRecursive(nint afcHandle, string fileOnPC, string fileOnPhone, DataTransferEventHandler progressCallback, ref List<string> succeedListFile, ref bool cancel)
	{
		bool result = true;
		byte[] buffer = null;
		// Trimming the trailing separator makes Path.GetFileName return the last name even when
		// the argument is a directory.
		fileOnPC = fileOnPC.TrimEnd(Path.DirectorySeparatorChar);
		if (fileOnPhone.EndsWith(StringTable.Get(22786)))
		{
			fileOnPhone += Path.GetFileName(fileOnPC);
		}
		long position = 0L;
		if (File.Exists(fileOnPC))
		{
			buffer = new byte[bufferSize + 1];
			DataTransferEventArgs dataTransferEventArgs = new DataTransferEventArgs(fileOnPhone, fileOnPC);
			using (FileStream fileStream = File.OpenRead(fileOnPC))
			{
				iPhoneFile phoneFile = null;
				try
				{
					phoneFile = iPhoneFile.OpenWrite(this, afcHandle, fileOnPhone);
					if (phoneFile == null)
					{
						result = false;
						dataTransferEventArgs.Success = false;
					}
					else
					{
						int read = fileStream.Read(buffer, 0, buffer.Length);
						DateTime lastTick = DateTime.Now;
						long bytesSinceTick = 0L;
						int speed = 0;
						dataTransferEventArgs.FileSize = fileStream.Length;
						while (read > 0)
						{
							if (progressCallback != null)
							{
								bytesSinceTick += read;
								DateTime now = DateTime.Now;
								TimeSpan elapsed = now.Subtract(lastTick);
								double totalSeconds = elapsed.TotalSeconds;
								// Speed is recalculated at most once per second as bytes since the
								// last update divided by the elapsed seconds. Example: 3145728
								// bytes over 1.5 s gives 2097152 bytes per second; between updates
								// the previous figure is reported.
								if (totalSeconds >= 1.0)
								{
									speed = (int)((double)bytesSinceTick / totalSeconds);
									lastTick = DateTime.Now;
									bytesSinceTick = 0L;
								}
								dataTransferEventArgs.Speed = speed;
								dataTransferEventArgs.LastTransSize = read;
								progressCallback(dataTransferEventArgs);
								if (dataTransferEventArgs.Cancel)
								{
									// A cancelled upload deletes the partial device file and sets
									// the shared flag, which stops the caller's loop as well.
									DeleteFile(afcHandle, fileOnPhone);
									cancel = true;
									result = false;
									break;
								}
							}
							phoneFile.Write(buffer, 0, read);
							dataTransferEventArgs.TransSize += read;
							// Whenever the running total lands exactly on a multiple of 104857600
							// bytes (100 MiB), it is compared with the device file position. A
							// position that is zero or smaller is reported as a full disk.
							if (dataTransferEventArgs.TransSize % 104857600 == 0L)
							{
								position = phoneFile.Position;
								if (position == 0L || position < dataTransferEventArgs.TransSize)
								{
									dataTransferEventArgs.ErrorType = ErrorType.DiskIsFull;
									throw new Exception(StringTable.Get(137898));
								}
							}
							read = fileStream.Read(buffer, 0, buffer.Length);
						}
						dataTransferEventArgs.LastTransSize = 0;
						dataTransferEventArgs.TransSize = dataTransferEventArgs.FileSize;
						// After the loop, the device file length must equal the PC file length.
						// Otherwise the disk-full error is thrown and cancel is set, which stops
						// the whole upload.
						if (!dataTransferEventArgs.Cancel && dataTransferEventArgs.FileSize != phoneFile.Position)
						{
							dataTransferEventArgs.ErrorType = ErrorType.DiskIsFull;
							cancel = true;
							throw new Exception(StringTable.Get(137898));
						}
						phoneFile.Close();
					}
				}
				catch (Exception ex)
				{
					// Any failure closes and deletes the device file and stores the message for
					// the final callback.
					if (phoneFile != null)
					{
						phoneFile.Close();
						DeleteFile(afcHandle, fileOnPhone);
					}
					Common.Log(ex.ToString() + StringTable.Get(158808) + position + StringTable.Get(158838) + dataTransferEventArgs.TransSize);
					result = false;
					dataTransferEventArgs.LastErrMsg = ex.Message;
					dataTransferEventArgs.Success = result;
				}
			}
			// One final callback reports the finished or failed transfer.
			if (progressCallback != null)
			{
				progressCallback(dataTransferEventArgs);
			}
			if (result && succeedListFile != null)
			{
				succeedListFile.Add(fileOnPhone);
			}
		}
		else if (Directory.Exists(fileOnPC))
		{
			// A directory that cannot be created marks the result false. Its contents are still
			// attempted, and its path is still added to the success list.
			if (!Exists(afcHandle, fileOnPhone) && !CreateDirectory(afcHandle, fileOnPhone))
			{
				result = false;
			}
			if (succeedListFile != null)
			{
				succeedListFile.Add(fileOnPhone);
			}
			string phoneDirectory = fileOnPhone;
			if (!phoneDirectory.EndsWith(StringTable.Get(22786)))
			{
				phoneDirectory = fileOnPhone + StringTable.Get(22786);
			}
			bool stopped = false;
			string[] files = Directory.GetFiles(fileOnPC);
			foreach (string file in files)
			{
				if (!CopyToPhoneRecursive(afcHandle, file, phoneDirectory, progressCallback, ref succeedListFile, ref cancel))
				{
					result = false;
				}
				if (cancel)
				{
					stopped = true;
					break;
				}
			}
			if (!stopped)
			{
				string[] directories = Directory.GetDirectories(fileOnPC);
				foreach (string directory in directories)
				{
					if (!CopyToPhoneRecursive(afcHandle, directory, phoneDirectory, progressCallback, ref succeedListFile, ref cancel))
					{
						result = false;
					}
					if (cancel)
					{
						break;
					}
				}
			}
		}
		else
		{
			result = false;
		}
		if (buffer != null)
		{
			buffer = null;
		}
		return result;
	}

	public bool OperationDownFromPhone(nint afcHandle, string fileOnPhone, string fileOnPC)
	{
		List<string> downloadedFiles = null;
		return OperationDownFromPhone(afcHandle, fileOnPhone, fileOnPC, null, ref downloadedFiles);
	}

	public bool OperationDownFromPhone(nint afcHandle, string fileOnPhone, string fileOnPC, DataTransferEventHandler progressCallback)
	{
		List<string> downloadedFiles = null;
		return OperationDownFromPhone(afcHandle, fileOnPhone, fileOnPC, progressCallback, ref downloadedFiles);
	}

	public bool OperationDownFromPhone(nint afcHandle, string fileOnPhone, string fileOnPC, DataTransferEventHandler progressCallback, ref List<string> downloadedFiles)
	{
		bool cancel = false;
		return DownFromPhoneRecursive(afcHandle, fileOnPhone, fileOnPC, progressCallback, ref downloadedFiles, ref cancel);
	}

	/// <summary>
	/// Copies a device file or directory to the PC. An existing PC file at the target is deleted
	/// first, and false is returned if that fails or the device path does not exist. A PC path
	/// ending in the directory separator gets the device file name appended, after
	/// ReplaceWinIllegalName. Device directories become PC directories, and their entries from
	/// OperationGetFiles are downloaded into them.
	/// </summary>
	private bool DownFromPhoneRecursive(nint afcHandle, string fileOnPhone, string fileOnPC, DataTransferEventHandler progressCallback, ref List<string> downloadedFiles, ref bool cancel)
	{
		if (File.Exists(fileOnPC))
		{
			try
			{
				File.Delete(fileOnPC);
			}
			catch
			{
				return false;
			}
		}
		if (!OperationExists(afcHandle, fileOnPhone))
		{
			return false;
		}
		bool result = true;
		byte[] buffer = null;
		iPhoneFileInfo fileInfo = null;
		if (fileOnPC.EndsWith(Path.DirectorySeparatorChar.ToString()))
		{
			fileOnPC += Utility.ReplaceWinIllegalName(GetFileName(fileOnPhone));
		}
		if (!OperationIsDirectory(afcHandle, fileOnPhone, ref fileInfo))
		{
			// No file info was produced, so nothing is copied; the method returns with result
			// still true.
			if (fileInfo == null)
			{
				return result;
			}
			DataTransferEventArgs dataTransferEventArgs = new DataTransferEventArgs(fileOnPhone, fileOnPC);
			buffer = new byte[bufferSize + 1];
			try
			{
				// A link is followed. A target starting with the separator replaces the path, and
				// any other target is appended with the separator to GetDirectoryName of the link.
				if (fileInfo.LinkTarget.Length > 0)
				{
					if (fileInfo.LinkTarget.StartsWith(StringTable.Get(22786)))
					{
						fileOnPhone = fileInfo.LinkTarget;
					}
					else
					{
						fileOnPhone = GetDirectoryName(fileOnPhone) + StringTable.Get(22786) + fileInfo.LinkTarget;
					}
				}
				// FileMode.Create creates or truncates the PC file before the device file is
				// opened.
				using (FileStream fileStream = new FileStream(fileOnPC, FileMode.Create))
				{
					iPhoneFile phoneFile = iPhoneFile.OpenRead(this, afcHandle, fileOnPhone);
					if (phoneFile == null)
					{
						result = false;
					}
					else
					{
						int read = phoneFile.Read(buffer, 0, buffer.Length);
						// A negative first read closes the device file and returns false.
						if (read < 0)
						{
							phoneFile.Close();
							return false;
						}
						DateTime lastTick = DateTime.Now;
						long bytesSinceTick = 0L;
						int speed = 0;
						dataTransferEventArgs.FileSize = OperationFileSize(afcHandle, fileOnPhone);
						try
						{
							while (read > 0)
							{
								if (progressCallback != null)
								{
									bytesSinceTick += read;
									DateTime now = DateTime.Now;
									TimeSpan elapsed = now.Subtract(lastTick);
									double totalSeconds = elapsed.TotalSeconds;
									if (totalSeconds >= 1.0)
									{
										speed = (int)((double)bytesSinceTick / totalSeconds);
										lastTick = DateTime.Now;
										bytesSinceTick = 0L;
									}
									dataTransferEventArgs.Speed = speed;
									dataTransferEventArgs.LastTransSize = read;
									progressCallback(dataTransferEventArgs);
									if (dataTransferEventArgs.Cancel)
									{
										cancel = true;
										result = false;
										break;
									}
								}
								fileStream.Write(buffer, 0, read);
								dataTransferEventArgs.TransSize += read;
								read = phoneFile.Read(buffer, 0, buffer.Length);
							}
							// A negative read after the loop marks the download as failed while
							// keeping the bytes already written.
							if (read < 0)
							{
								result = false;
							}
							phoneFile.Close();
							dataTransferEventArgs.LastTransSize = 0;
							dataTransferEventArgs.TransSize = dataTransferEventArgs.FileSize;
						}
						catch (Exception)
						{
							if (phoneFile != null)
							{
								phoneFile.Close();
							}
							result = false;
						}
					}
				}
				// On cancel, the PC file is deleted only after the using block has closed its
				// stream.
				if (dataTransferEventArgs.Cancel)
				{
					try
					{
						if (File.Exists(fileOnPC))
						{
							File.Delete(fileOnPC);
						}
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception)
			{
				// An exception outside the inner handler deletes the PC file only when nothing was
				// written to it.
				try
				{
					if (File.Exists(fileOnPC) && new FileInfo(fileOnPC).Length == 0L)
					{
						File.Delete(fileOnPC);
					}
				}
				catch
				{
				}
				result = false;
			}
			dataTransferEventArgs.Success = result;
			if (progressCallback != null)
			{
				progressCallback(dataTransferEventArgs);
			}
			if (result && downloadedFiles != null)
			{
				downloadedFiles.Add(fileOnPC);
			}
		}
		else
		{
			// Creates the PC directory if needed and lists it in downloadedFiles before its
			// children.
			if (!Directory.Exists(fileOnPC))
			{
				Directory.CreateDirectory(fileOnPC);
			}
			if (downloadedFiles != null)
			{
				downloadedFiles.Add(fileOnPC);
			}
			string dirPathOnPC = fileOnPC + Path.DirectorySeparatorChar.ToString();
			string[] files = OperationGetFiles(afcHandle, fileOnPhone, true);
			foreach (string file in files)
			{
				// Child device paths are built by trimming trailing '/' and adding the separator
				// and the name. The PC side passes the directory path with a trailing separator,
				// so each child appends its own name.
				if (!DownFromPhoneRecursive(afcHandle, fileOnPhone.TrimEnd('/'.ToString().ToCharArray()) + StringTable.Get(22786) + file, dirPathOnPC, progressCallback, ref downloadedFiles, ref cancel))
				{
					result = false;
				}
				if (cancel)
				{
					break;
				}
			}
		}
		if (buffer != null)
		{
			buffer = null;
		}
		return result;
	}
}
