/*
 * Declares the managed-side contract with a native streaming library: delegate types describing
 * the Cdecl callbacks the library can raise, one struct that mirrors a native screen-device
 * record, and static extern entry points loaded from a relative dylib path. Most entry points, and
 * every delegate, carry a leading target string, so calls and callbacks are tied together by that
 * string. Configuration is passed as JSON strings plus an opaque IntPtr and process id to
 * DoDaemon, DoStreams and DoLivestream. Results come back asynchronously through the delegates,
 * not through return values; only HasDefaultMicrophone and HasDefaultSpeaker return anything.
 */
using System;
using System.Runtime.InteropServices;

namespace GarroVik {
	/// <summary>
	/// Every import here uses a path relative to the process's working location, so loading fails
	/// with DllNotFoundException if the app is not started from a layout where
	/// ../Resources/Frameworks/libstreaming.dylib resolves. Any delegate instance handed to native
	/// code must stay referenced on the managed side for as long as the library may call it, or the
	/// garbage collector can reclaim it and the callback will crash.
	/// </summary>
	public class LibStreamDll {
		/**
		 * 编解码回调函数
		 */
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void trace_callback_t(string targetID, int level, string msg);

		//视频编解码回调函数
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void multimedia_callback_t(string targetID, IntPtr bmp_buffer, int width, int height, int video_rotation);

		//视频编解码回调函数
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void resolution_callback_t(string targetID, int width, int height, int halfWidth, int halfHeight);

		//连接状态回调函数
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void iceconnectionchange_callback_t(string targetID, int state);

		//统计状态回调函数
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void statcomplete_callback_t(string targetID, IntPtr report, int length);

		//音频编解码回调函数
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void audiotrack_callback_t(string target, IntPtr audio_data,
			int bits_per_sample, int sample_rate, int number_of_channels, int number_of_frames);

		/**
		 * 云目代码回调函数
		 */
		//推屏开始，先回这个
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void liver_streaming_callback_t(string target, string offer_sdp);

		//reply回复失败，回报错误信息
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void failture_callback_t(string target, int errcode, string errmsg);

		//mqtt连接错误回调
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void mqtt_failture_callback_t(string target, int status, string msg);

		//rtc数据channel回调
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void databinarymessage_callback_t(string target, IntPtr message, int length);

		/// <summary>
		/// Text counterpart of databinarymessage_callback_t: the message arrives already marshaled
		/// to a managed string, so no length parameter is needed.
		/// </summary>
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void datamessage_callback_t(string target, string msg);

		/// <summary>
		/// Pack = 1 removes padding, so the marshaled layout is 2 bytes for first_screen, 2 for
		/// device_index and 32 inline bytes for device_name, 36 bytes in all, since the struct's
		/// default character set is single-byte. Changing field order or types breaks the match
		/// with native memory.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct __DISPLAYDEVICES__
		{
			/// <summary>
			/// Held as a 16-bit integer rather than bool, so the marshaler does no bool conversion
			/// and the caller compares against zero itself.
			/// </summary>
			public short first_screen;      //是否是主屏
			/// <summary>
			/// Unsigned 16-bit, so indexes run from 0 to 65535 and can never be negative.
			/// </summary>
			public ushort device_index;     //屏幕序号
			/// <summary>
			/// ByValTStr with SizeConst 32 stores the name inline in the struct, not as a pointer.
			/// A longer name is cut to 31 characters plus the terminating null when marshaled to
			/// native.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string device_name;      //设备名称，MacOSX系统下为屏幕序号
		}

		/// <summary>
		/// overstate is handed through as a raw int; no values for it are defined in this class.
		/// </summary>
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void full_over_callback_t(string target, int overstate);

		//屏幕列表回调
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void screen_capturer_callback_t(string target,int current_screen_index, string screen_lists, int has_image);

		/// <summary>
		/// The device list arrives as a count and a raw pointer rather than an array of
		/// __DISPLAYDEVICES__, so the receiver must read the records from alldevices itself, using
		/// the 36-byte packed layout above.
		/// </summary>
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void screen_display_devices_callback_t(string target, int totalDevices, IntPtr alldevices);

		//推送桌面帧信息
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		public delegate void screen_renderer_callback_t(string target, int screen_index, IntPtr screen_buffer, int width, int height);

		/***********
		 * 跨平台接口，可发送文本信息
		***************/
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DoSendTextChannel")]
		public static extern void DoSendTextChannel(String target, String message);

		/***********
		 * MACOSX , 某些接口MACOSX 和 windows 是不同的，将公用接口和 MacOSX 独有接口分开实现。
		 * 跨平台的有，HasDefaultMicroPhone，HasDefaultSpeaker，TestDevices，Broadcast，Daemon，DataPush功能
		 * ***************/
		//判断是否有默认声卡
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "HasDefaultMicrophone")]
		public static extern bool HasDefaultMicrophone();

		//判断是否有默认扬声器
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "HasDefaultSpeaker")]
		public static extern bool HasDefaultSpeaker();

		//开启广播（扫码调用）
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "BroadCast")]
		public static extern void BroadCast(string target, bool enabled);

		//mqtt Daemon 模式
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DoDaemon")]
		public static extern void DoDaemon(string target, string topicJson, string mqttJsons, IntPtr ptrWork, int pid);

		//结束
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DoDispose")]
		public static extern void DoDispose(string target);

		//统计当前信息
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DoStats")]
		public static extern void DoStats(string target);

		/// <summary>
		/// Width, height and fps are passed as plain ints without any managed-side checks, so range
		/// validation, if any, happens in the native library.
		/// </summary>
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CastScreenSource")]
		public static extern void CastScreenSource(string target, int screenIndex, int width, int height, int fps);

		/// <summary>
		/// Takes the same screenIndex convention as CastScreenSource. It returns nothing directly,
		/// so any outcome has to arrive through one of the screen callbacks registered with the
		/// library.
		/// </summary>
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetSelectScreens")]
		public static extern void GetSelectScreens(string target, int screenIndex);

		//云目连接,启动流
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DoStreams")]
		public static extern void DoStreams(string target, string topicJsons, string mqttJsons, string rtcJsons, int level, IntPtr ptrWorks);

		//通过 RTC 的data channel进行通信
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DoSendDataChannel")]
		public unsafe static extern void DoSendDataChannel(string target, byte* datas, long length);

        /// <summary>
        /// Like the other toggles below, this passes an int rather than a bool, so callers pass 0
        /// or 1 explicitly and no bool marshaling size applies.
        /// </summary>
        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DoPlayChange")]
		public static extern void DoPlayChange(string target, int enabled);

		// 打开或关闭播放声卡
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DoSetAudioPlayout")]
		public static extern void DoSetAudioPlayout(string target, int enabled);

		// 开启或关闭音频录制
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DoSetAudioRecording")]
		public static extern void DoSetAudioRecording(string target, int enabled);

		//设置解码帧序列大小
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DoSetResolutionFrame")]
		public static extern void DoSetResolutionFrame(string target, int width, int height, int rate);

        // 开启或关闭麦克风静音
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DoSetMicrophoneMute")]
		public static extern void DoSetMicrophoneMute(string target, int muted);

		// 开启或关闭播放音频（仅播放文件）
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Playout")]
		public static extern void Playout(string target, int enabled);

		/******直播流程调用接口*******/
		//MQTT启动直播流程，OFFER很长，可在object里面赐值，等主控端返回answer时再将结果发送给主控端，启动执行LiveStreaming代码。
		//这个回调方法要快些返回。
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DoLivestream")]
		public static extern void DoLivestream(string target, string livingJson, IntPtr ptrWork, int pid);

		//转播流程调用接口
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DoOfferReply")]
		public static extern void DoOfferReply(string target, string answer_sdp);

		/**********************************************************/

		//接收终端RTC事件
		[DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DoIceCandidates")]
		public static extern void DoIceCandidates(string target, string candidates);

	}
}
