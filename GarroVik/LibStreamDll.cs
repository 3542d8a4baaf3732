/*
 * Declares the managed entry points into the native streaming library and the callback signatures
 * that library can call back through. Each import and each callback delegate uses the Cdecl
 * convention and takes a string identifier as its first argument. Settings cross as JSON text or
 * plain ints, while buffers and callback tables cross as raw pointers, so keeping them alive and
 * pinned is up to the caller.
 */
using System;
using System.Security.Cryptography;

using Foundation;
using WebSocket4Net;
using SuperSocket.ClientEngine;

using AppKit;
using CoreGraphics;
using SeldeVia;

using System.Runtime.InteropServices;
using System.Security.Authentication;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public class LibStreamDll
	{
		/// <summary>
		/// The bool is marshalled by default as a 4-byte BOOL, so the native parameter must be
		/// int-sized; the other switches below pass an int directly.
		/// </summary>
		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "BroadCast", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void BroadCast(string target, bool enabled);

		/// <summary>
		/// Configuration goes over as JSON text and ptrWork as an opaque pointer; if it carries
		/// function pointers made from delegates, those delegates must stay referenced from managed
		/// code for as long as native code may call them.
		/// </summary>
		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoDaemon", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void DoDaemon(string target, string topicJson, string mqttJsons, IntPtr ptrWork,int pid);

		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoDispose", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void DoDispose(string target);

		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoStats", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void DoStats(string target);

		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "CastScreenSource", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void CastScreenSource(string target, int screenIndex, int width, int height, int fps);

		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "GetSelectScreens", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void GetSelectScreens(string target, int screenIndex);

		/// <summary>
		/// Takes three JSON strings plus a level, and ptrWorks follows the same lifetime rule as
		/// the pointer given to DoDaemon.
		/// </summary>
		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoStreams", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void DoStreams(string target, string topicJsons, string mqttJsons, string rtcJsons, int level, IntPtr ptrWorks);

		/// <summary>
		/// Native code reads through the byte pointer during the call, so the source array must be
		/// pinned, for example with fixed, until it returns; length is a 64-bit long and must match
		/// a 64-bit native parameter.
		/// </summary>
		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoSendDataChannel", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void DoSendDataChannel(string target, byte *datas,long length);

		/// <summary>
		/// These switches are plain ints passed through unchanged, so what each value means is
		/// decided by the native side.
		/// </summary>
		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoPlayChange", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void DoPlayChange(string target,int enabled);

		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoSetAudioPlayout", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void DoSetAudioPlayout(string target, int enabled);

		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoSetAudioRecording", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void DoSetAudioRecording(string target, int enabled);

		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoSetResolutionFrame", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void DoSetResolutionFrame(string target, int width, int height,int rate);

		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoSetMicrophoneMute", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void DoSetMicrophoneMute(string target,int muted);

		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "Playout", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void Playout(string target, int enabled);

		/// <summary>
		/// Like DoDaemon, takes JSON text, an opaque pointer and a pid, with the same delegate
		/// lifetime rule for ptrWork.
		/// </summary>
		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoLivestream", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void DoLivestream(string target,string livingJson, IntPtr ptrWork, int pid);

		/// <summary>
		/// The answer SDP here and the candidate list below cross as plain text in whatever format
		/// the native side parses.
		/// </summary>
		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoOfferReply", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void DoOfferReply(string target,string answer_sdp);

		[DllImport("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoIceCandidates", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static unsafe extern void DoIceCandidates(string target,string candidates);

		/// <summary>
		/// Pack = 1 removes padding, so the marshalled layout is two 2-byte integers followed by a
		/// 32-byte inline string, 36 bytes in all with the default ANSI character set.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct __DISPLAYDEVICES__
		{
			public Int16 first_screen;
			public UInt16 device_index;

			/// <summary>
			/// ByValTStr with SizeConst 32 keeps room for a terminator, so at most 31 characters
			/// survive marshalling and longer names are cut.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string device_name;
		};

		/// <summary>
		/// Each delegate type below describes a native callback; an instance handed to native code
		/// must be kept referenced in a field or similar, because the garbage collector does not
		/// see the native copy of its pointer.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void mqtt_failture_callback_t(string target,int status,string msg);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void multimedia_callback_t(string targetID,IntPtr bmp_buffer,int width,int height, int video_rotation);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void audiotrack_callback_t(string target,IntPtr audio_data,int bits_per_sample,int sample_rate,int number_of_channels,int number_of_frames);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void databinarymessage_callback_t(string target, IntPtr message, int length);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void datamessage_callback_t(string target, string msg);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void failture_callback_t(string target, int errcode, string errmsg);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void full_over_callback_t(string target, int overstate);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void iceconnectionchange_callback_t(string targetID, int state);
	
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void resolution_callback_t(string targetID,int width,int height,int halfWidth,int halfHeight);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void screen_capturer_callback_t(string target,int current_screen_index, string screen_lists,int has_image);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void screen_display_devices_callback_t(string target,int totalDevices, IntPtr alldevices);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void screen_renderer_callback_t(string target,int screen_index,IntPtr screen_buffer,int width,int height);

		/// <summary>
		/// The report arrives as a raw pointer plus a byte length, so reading it means copying
		/// length bytes out, for example with Marshal.Copy.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void statcomplete_callback_t(string targetID, IntPtr report, int length);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void trace_callback_t(string targetID, int level, string msg);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void liver_streaming_callback_t(string target,string offer_sdp);
	}
}
