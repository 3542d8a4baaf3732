/*
 * Declares the managed entry points into the native AirPlay library; each call uses Cdecl and
 * takes a handle string first, and every call except Start also takes a device ID.
 */
using System;
using System.Runtime.InteropServices;

namespace GarroVik
{
	public class libAirPlayDllHelper
	{
		private const string DllNameAirPlay = @"../Resources/Frameworks/libAirPlay.dylib";

		/// <summary>
		/// The bool return is read as a 4-byte BOOL by default, and callback is a raw pointer whose
		/// delegate, if any, must stay referenced.
		/// </summary>
		[DllImport(DllNameAirPlay, EntryPoint = "Start", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Start(string handle,IntPtr callback, string paraJsons);

		[DllImport(DllNameAirPlay, EntryPoint = "Stop", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void Stop(string handle, string deviceID);

		[DllImport(DllNameAirPlay, EntryPoint = "ReleaseHandle", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void ReleaseHandle(string handle, string deviceID,bool forced);

		[DllImport(DllNameAirPlay, EntryPoint = "SetScale", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetScale(string handle, string deviceID, float fRatio);

		/// <summary>
		/// For a string return the marshaller copies the text and then frees the native buffer, so
		/// the library must return memory from a compatible allocator, not a static buffer.
		/// </summary>
		[DllImport(DllNameAirPlay, EntryPoint = "GetAirplayArgs", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern string GetAirplayArgs(string handle, string deviceID);

		[DllImport(DllNameAirPlay, EntryPoint = "PlayAudio", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void PlayAudio(string handle, string deviceID);

		[DllImport(DllNameAirPlay, EntryPoint = "PauseAudio", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void PauseAudio(string handle, string deviceID);

		[DllImport(DllNameAirPlay, EntryPoint = "StopAudio", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void StopAudio(string handle, string deviceID);
	}
}
