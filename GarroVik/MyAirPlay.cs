/*
 * Runs an AirPlay receiver through a native library and turns its callbacks into .NET events and
 * device updates. The static constructor fills a struct of Cdecl function pointers and copies it
 * into unmanaged memory. StartService passes that pointer to DllHelper.Start together with a JSON
 * options string. The native side then calls OnConnected, OnDisconnected, OnFailture,
 * OnRenderAudio, OnRenderVideo and OnCompletedRenderVideo. Those handlers look devices up in
 * AirSocket.Share and raise the static events or push frames into the device's mirror. All state
 * is static and shared: the callback block, the current handle and the service status.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using SeldeVia;

using Foundation;

using CoreGraphics;

namespace GarroVik{
	public class MyAirPlay
	{
		#region 私有变量
		private static object mLocker =new object();
		/// <summary>
		/// Holds the delegates for the class's lifetime, so they stay referenced while native code
		/// keeps their function pointers.
		/// </summary>
		private static AirPlayCallback mAirPlayCallback;
		/// <summary>
		/// Unmanaged copy of mAirPlayCallback. It is allocated once in the static constructor and
		/// handed to the native library on every start.
		/// </summary>
		private static IntPtr mHandleAirPlay = IntPtr.Zero;
		/// <summary>
		/// Set once from ServerName in the static constructor, so a later change to the configured
		/// device name does not change Name.
		/// </summary>
		private static string mName = string.Empty;
		private static bool mIsUsbMode = false;
		static AirPlayState _airPlayStatus = AirPlayState.Stop;
		private static string mstrCurrentHandle = "";
		static NSObject _nsobject = new NSObject();
		#endregion 私有变量

		#region 事件回调

		public static event EventHandler<AirDevice> RenderVideo = null;
		public static event EventHandler<AirDevice> RenderAudio = null;
		public static event EventHandler<AirDevice> ConnectChanged = null;
		public static event EventHandler StatusChanged = null;
		#endregion 事件回调
		#region 公共属性
		/// <summary>
		/// 开启USB
		/// </summary>
		public static bool IsUsbMode
		{
			get{
				return mIsUsbMode;
			}
			set{
				mIsUsbMode = value;
			}
		}

		/// <summary>
		/// AirPlay Name
		/// </summary>
		public static string Name {
			get {
				return mName;
			}
		}

		/// <summary>
		/// 服务端名称，注：主要用于android手机检查服务端
		/// </summary>
		public static string ServerName {
			// Builds "App - device". For example, app name "X" with an empty configured name and
			// computer "PC1" gives "X - PC1".
			get {
				string name = AirConfig.Share.DeviceName;

				if(name.IsEmpty () ){
					name = Common.GetComputerName();
				}

				return string.Format ("{0} - {1}", Common.App_Name, name);
			}
		}

		#endregion 公共属性

		/// <summary>
		/// Each delegate must be assigned before StructureToPtr, because the marshaller copies the
		/// function pointers at that moment.
		/// </summary>
		static MyAirPlay () {
			mName = ServerName;
			mAirPlayCallback.Connected = OnConnected;
			mAirPlayCallback.Disconnected = OnDisconnected;
			mAirPlayCallback.Failture = OnFailture;
			mAirPlayCallback.RenderAudio = OnRenderAudio;
			mAirPlayCallback.RenderVideo = OnRenderVideo;
			mAirPlayCallback.CompleteRenderVideo = OnCompletedRenderVideo;

			mHandleAirPlay = Marshal.AllocHGlobal (Marshal.SizeOf<AirPlayCallback> (mAirPlayCallback));
			Marshal.StructureToPtr<AirPlayCallback>(mAirPlayCallback, mHandleAirPlay, false);
		}

		static bool CheckBonjourService () {
			return true;
		}

		public static string CurrentHandle => mstrCurrentHandle;

		#region 公共方法

		#region 启动服务

		/// <summary>
		/// 启动服务
		/// </summary>
		/// <param name="handle">进程标识</param>
		public static bool StartService (string handle) {
			return StartService (handle, string.Empty);
		}

		/// <summary>
		/// 启动服务
		/// </summary>
		/// <param name="handle">进程标识</param>
		/// <param name="airPlayServiceName">设备名称</param>
		public static bool StartService (string handle, string airPlayServiceName) {
			return StartService (handle, airPlayServiceName, string.Empty);
		}

		/// <summary>
		/// 启动服务
		/// </summary>
		/// <param name="handle">进程标识</param>
		/// <param name="airPlayServiceName">设备名称</param>
		/// <param name="logFileOfAirPlay">日志文件名</param>
		public static bool StartService (string handle, string airPlayServiceName, string logFileOfAirPlay) {
			bool ret = false;
			// The ports are read before the try so the finally block can advance them even when
			// startup throws.
			int raopPort = AirConfig.Share.AirPlay_Raop_Port;
			int airPlayPort = AirConfig.Share.AirPlay_Port;
			int mirrorPort = AirConfig.Share.AirPlay_Mirror_Port;
			try
			{
				mstrCurrentHandle = handle;
				if (string.IsNullOrEmpty (logFileOfAirPlay)) {
					// With no log name given, the default is one file per calendar day under the
					// logs folder, named AirPlay plus the yyyyMMdd date.
					logFileOfAirPlay = System.IO.Path.Combine (Folder.LogsFolder, string.Format ("AirPlay{0}.log", DateTime.Now.ToString ("yyyyMMdd")));
				}
				if (string.IsNullOrEmpty (airPlayServiceName)) {
					// An empty service name falls back to the name captured at class load.
					airPlayServiceName = mName;
				}

				JsonObject options = new JsonObject ();

				options.Add ("log_file_name", logFileOfAirPlay);
				options.Add ("airserver", airPlayServiceName);
				options.Add ("time_out", 3);
				options.Add ("fps", 30);

				options.Add ("raop_port", raopPort);
				options.Add ("airplay_port", airPlayPort);
				options.Add ("mirror_port", mirrorPort);


				options.Add ("IpAddr", Common.GetIPAddress ());
				options.Add ("MacAddr", Common.GetMacAddress ());

				string optionsJson = JsonParser.SaveString (options);
				// mHandleAirPlay is the callback block built in the static constructor; the native
				// side receives it as a raw pointer.
				ret = DllHelper.Start (handle, mHandleAirPlay, optionsJson);
				Log.Write ("StartService->{0}:{1},{2}", handle, ret, optionsJson);
			} catch(Exception ex) {
				Log.Warning(ex.ToString(), "MyAirplay.StartService");
			} finally {
				// Every start attempt, successful or not, moves each port up by one for the next
				// call. For example, RAOP port 5000 becomes 5001, and a second start then uses
				// 5001.
				AirConfig.Share.AirPlay_Raop_Port = raopPort + 1;
				AirConfig.Share.AirPlay_Port = airPlayPort + 1;
				AirConfig.Share.AirPlay_Mirror_Port = mirrorPort + 1;

			}
			// An exception leaves ret false, so a throwing start reports Fail rather than Stop.
			Status = ret ? AirPlayState.Run : AirPlayState.Fail;
			return ret;
		}
		#endregion 启动服务

		#region 停止AirPlay
		/// <summary>
		/// 停止服务
		/// </summary>
		/// <param name="handle">进程标识</param>
		public static void StopService (string handle, string deviceId) {
			if(handle.IsEmpty()){
				return;
			}
			Log.Write("StopService->{0},deviceId:{1}",handle,deviceId);
			try
			{
				// The temporary list is searched too, so a device that is still pending can also
				// be flagged as closing.
				AirDevice inst = getDevice (deviceId, true);
				if (inst != null) {
					// IsClosing is set before the native stop call; OnCompletedRenderVideo clears
					// it once the native side reports flag 1.
					inst.AirMirror.IsClosing = true;
				}

				DllHelper.Stop (handle, deviceId);
			} catch(Exception ex) {
				Log.Warning(ex.ToString(), "MyAirplay.Stop");
			}
		}

		public static void StopAudio(string handle, string deviceId) {
			if (handle.IsEmpty ()) {
				return;
			}
			try
			{
				DllHelper.StopAudio (handle, deviceId);
			} catch(Exception ex) {
				Log.Warning(ex.ToString(), "MyAirplay.StopAudio");
			}
		}

		public static void PlayAudio(string handle, string deviceId) {
			if (handle.IsEmpty ()) {
				return;
			}
			try
			{
				DllHelper.PlayAudio (handle, deviceId);
			} catch(Exception ex) {
				Log.Warning(ex.ToString(), "MyAirplay.PlayAudio");
			}
		}

		/// <summary>
		/// Passes empty handle and device id to the native stop. Status becomes Stop even when that
		/// call throws.
		/// </summary>
		public static void StopService(string fromModule){
			Log.Write ("StopService from {0}", fromModule);
			try
			{
				DllHelper.Stop (string.Empty, string.Empty);
			} catch(Exception ex) {
				Log.Warning(ex.ToString(), "MyAirplay.Stop");
			}
			Status = AirPlayState.Stop;
		}

		#endregion 停止AirPlay
		#endregion 公共方法
		public static AirPlayState Status{
			get{
				return _airPlayStatus;
			}
			// Each assignment raises StatusChanged with a null sender, even when the value is
			// unchanged.
			private set{
				_airPlayStatus=value;
				StatusChanged?.Invoke(null, EventArgs.Empty);
			}
		}

		public static bool Exists (string handle, string deviceId) {
			// True when some shared device other than deviceId, as decided by Equals(deviceId,
			// false), has a handle that compares equal to the given one.
			return AirSocket.Share.ShareDevices.Find (aa => aa != null && !aa.Equals (deviceId, false) && LocalizationExtensions.Compare (aa.AirPlayHandle, handle)) != null;
		}

		/// <summary>
		/// Shared devices are searched first. The temporary list is consulted only when containTemp
		/// is true and no shared device matched.
		/// </summary>
		static AirDevice getDevice (string deviceID, bool containTemp = false) {
			if(containTemp){
				return AirSocket.Share.ShareDevices.Find (aa => aa != null && aa.Equals (deviceID, false))
					?? AirSocket.Share.TempDevices.Find (aa => {
						return aa != null && aa.Equals (deviceID, false);
					});
			}else{
				return AirSocket.Share.ShareDevices.Find (aa => aa != null && aa.Equals (deviceID, false));
			}
		}
		static void OnCompletedRenderVideo (string handle, string deviceId, int flag) {
			if(deviceId.IsNotEmpty()) {
				AirDevice inst = getDevice (deviceId, true);
				if (inst != null) {
					// Only flag 1 clears the closing mark. Other flag values are just logged.
					if (flag == 1) {
						inst.AirMirror.IsClosing = false;
					}
				}
			}
			Log.Debug ("OnCompletedRenderVideo->handle: {0},DeviceId: {1}, flag: {2}", handle, deviceId,flag);
			return;
		}

		static void OnConnected (string handle, string deviceID, string remoteArgs) {
			Log.Write("--------------------------------------------- AirPlay Onconnect ----------------------------------------------");
			Log.Information ("AirPlay.OnConnected->handle: {0}, DeviceId: {1}", handle,deviceID);

			try {
			// The lock makes concurrent connect callbacks build and announce their devices one at
			// a time.
			lock (_nsobject) {
				// The new device is not added to any list here. Subscribers of ConnectChanged
				// receive it and decide what to do with it.
				AirDevice inst = new AirDevice(deviceID);
				JsonObject jo = JsonParser.ParseString (remoteArgs);
				inst.AirPlayState = AirPlayState.Connected;
				// Each listed key is read without a check, so a missing key throws and the
				// connection is logged and dropped instead of being skipped.
				inst.OS_BuildVersion = jo["osBuildVersion"].ToString();
				inst.OS_Name = jo ["osName"].ToString ();
				inst.OS_Version = jo ["osVersion"].ToString ();
				inst.Name = jo ["remoteDeviceName"].ToString ();
				inst.AppVersion = "1100";
				inst.Manufacturer = "Apple";
				inst.Origin_Model = jo ["remoteModel"].ToString ();
				inst.Origin_Name = jo ["remoteDeviceName"].ToString ();
				inst.NetOption.IPAddress = jo ["remoteIP"].ToString ();
				inst.NetOption.MacAddress = jo["remoteMacAddress"].ToString ();
				inst.NetOption.UseWiFi = true;
				// The match is case-sensitive: a model containing "Mac" is treated as a computer,
				// and any other model as a pad.
				if(inst.Origin_Model.Contains ("Mac")){
					inst.DeviceType = AirDeviceType.Com;
				}else{
					inst.DeviceType = AirDeviceType.Pad;
				}
				inst.Status = AirDeviceStatus.Online;
				inst.CastType = CastTypeEnum.Air;
				inst.RS_Key = Common.NewGuid();
				inst.AirPlayHandle = handle;
				ConnectChanged?.Invoke(null, inst);
			}
			} catch(Exception ex) {
				Log.Warning(ex.ToString(), "MyAirPlay.OnConnected");
			}
		}
		static void OnDisconnected (string handle, string deviceID) {
			// Only shared devices are looked up, so a disconnect for a temporary or unknown device
			// is dropped without a log entry.
			AirDevice inst = getDevice(deviceID);
			if(inst==null){
				return;
			}
			inst.AirPlayState = AirPlayState.Stop;
			Log.Information ("AirPlay.OnDisconnected->handle: {0},DeviceId: {1}", handle,deviceID);
			ConnectChanged?.Invoke(null, inst);
		}
		static void OnFailture (string handle, string deviceID, int errcode, string errmsg) {
			AirDevice inst = getDevice(deviceID);
			if(inst==null){
				inst = new AirDevice(deviceID);
			}
			// Only these two codes mark the device failed and raise ConnectChanged. A device
			// unknown to the shared list is given a fresh instance so subscribers still receive
			// one.
			if(errcode==4086||errcode==4081){
				inst.AirPlayHandle = handle;
				inst.AirPlayState=AirPlayState.Fail;
				ConnectChanged?.Invoke(null, inst);
			}
			else if(errcode==-1)
				Log.Information("start airplay service fail");
			Log.Information ("AirPlay.OnFailture->handle: {0},DeviceId: {1}, errmsg: {2}", handle,deviceID, errmsg);
		}
		static void OnRenderAudio (string handle, string deviceID, IntPtr hAudioData) {
			try
			{
				// The audio buffer itself is not forwarded. Subscribers only learn which device
				// produced audio.
				if(hAudioData==IntPtr.Zero){
					return;
				}
				AirDevice inst = getDevice(deviceID);
				if(inst==null){
					return;
				}
				RenderAudio?.Invoke(null, inst);
			}catch(Exception ex){
				Log.Warning(ex.ToString(),"MyAirPlay.OnRenderVideo");
			}
		}


		/// <summary>
		/// Created on first use and reused for every frame instead of being rebuilt per callback.
		/// </summary>
		static CGColorSpace colorSpace
		{
			get{
				if(_colorSpace==null){
					_colorSpace = CGColorSpace.CreateDeviceRGB();
				}
				return _colorSpace;
			}
		}
		static CGColorSpace _colorSpace;
		[DllImport ("/System/Library/Frameworks/ApplicationServices.framework/Versions/A/Frameworks/CoreGraphics.framework/CoreGraphics"
			, EntryPoint="CGBitmapContextCreateImage")]
		static extern IntPtr CGBitmapContextCreateImage(IntPtr context);

		static void OnRenderVideo (string handle, string deviceID, IntPtr hVideoData, int imgWidth, int imgHeight) {
			try
			{
				// Empty frames are ignored before any bitmap is built, so a zero width or height
				// never reaches CGBitmapContext.
				if(hVideoData==IntPtr.Zero || imgWidth == 0 || imgHeight == 0)
					return;
				AirDevice inst = getDevice(deviceID,true);
				if(inst==null){
					return;
				}

				// The frame is assumed to be 4 bytes per pixel with no row padding. For example,
				// 1920x1080 gives 7680 bytes per row and 8294400 bytes in all.
				uint length = (uint)(imgWidth*imgHeight*4);
				nint bitsPerComponent = 8;
				int bytesPerRow = imgWidth*4;
				// Each pixel is read as 32-bit little-endian with its first channel ignored, so
				// bytes in memory run blue, green, red, unused.
				var bitmapInfo = CGBitmapFlags.ByteOrder32Little | CGBitmapFlags.NoneSkipFirst;

				CGImage cgImage = null;
				// The pool and the context are released right after ToImage. Only the resulting
				// CGImage is passed on.
				using(var pool = new NSAutoreleasePool()){
					using(var bitmapContext = new CGBitmapContext(hVideoData,imgWidth,imgHeight,bitsPerComponent,bytesPerRow,colorSpace,bitmapInfo)){
						cgImage = bitmapContext.ToImage();
					}
				}
				// The display and output rectangles both cover the whole frame, so no scaling or
				// cropping is requested.
				var r = new CGRect((float)0, (float)0, (float)imgWidth, (float)imgHeight) ;
				AirMirrorScreenshotArgs arg = new AirMirrorScreenshotArgs ()
				{
					DisplayRect = r,
					OutputRect = r,
					IsFirst = inst.IsFirstImage,
					DataLength = (int)length,
					Rotation = ScreenRotationEnum.Landscape,
					FromStream = true,
					ScreenRotation = ScreenRotationEnum.Landscape,
					ImageMode = AirFeatureTypeEnum.AirPlay,
					CurrentConnect = inst.AirMirror.CurrentConnect,
					ImageSize = r.Size
				};
				arg.CGImage = cgImage;
				inst.AirMirror.OnScreenshotCallback (arg);
			} catch (Exception ex) {
				Log.Warning(ex.ToString(),"MyAirPlay.OnRenderVideo");
			}
		}

		/// <summary>
		/// Every delegate uses Cdecl so its signature matches what the native library calls.
		/// </summary>
		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		private delegate void AirPlayConnectedCallbackDelegate (string handle, string remoteDeviceId, string remoteArgs);
		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		private delegate void AirPlayDisconnectedCallbackDelegate (string handle, string remoteDeviceId);
		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		private delegate void AirPlayFailtureCallbackDelegate (string handle, string remoteDeviceId, int errcode, string errmsg);
		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		private delegate void AirPlayRenderAudioCallbackDelegate (string handle, string remoteDeviceId, IntPtr audio_data);
		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		private delegate void AirPlayRenderVideoCallbackDelegate (string handle, string remoteDeviceId, IntPtr video_data, int width, int height);

		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		private delegate void AirPlayCompletedRenderVideoCallbackDelegate (string handle, string remoteDeviceId,int flag);

		/// <summary>
		/// The fields are laid out in declaration order. The order of the six function pointers is
		/// therefore the layout the native side reads through mHandleAirPlay.
		/// </summary>
		[StructLayout (LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct AirPlayCallback {
			[MarshalAs (UnmanagedType.FunctionPtr)]
			public AirPlayConnectedCallbackDelegate Connected;
			[MarshalAs (UnmanagedType.FunctionPtr)]
			public AirPlayDisconnectedCallbackDelegate Disconnected;
			[MarshalAs (UnmanagedType.FunctionPtr)]
			public AirPlayFailtureCallbackDelegate Failture;
			[MarshalAs (UnmanagedType.FunctionPtr)]
			public AirPlayRenderAudioCallbackDelegate RenderAudio;
			[MarshalAs (UnmanagedType.FunctionPtr)]
			public AirPlayRenderVideoCallbackDelegate RenderVideo;
			[MarshalAs (UnmanagedType.FunctionPtr)]
			public AirPlayCompletedRenderVideoCallbackDelegate CompleteRenderVideo;
		}
	}

	/// <summary>
	/// Values run from 0 for None to 4 for Not_Allowed, in declaration order.
	/// </summary>
	public enum Microphone_AccessGrantedEnum {
		None=0,
		Unauthorized,
		Under_Authorization,
		Allowed,
		Not_Allowed,
	}
}
