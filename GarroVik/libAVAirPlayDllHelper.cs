/*
 * Declares the managed entry points into the native capture library, which mostly work per device
 * named by a unique-ID string, plus the callback type it can call with video frames. All imports
 * use Cdecl; the sample-buffer functions take only a raw pointer or nothing instead of a device
 * ID.
 */
using System;
using System.Runtime.InteropServices;

namespace GarroVik
{
	public class libAVAirPlayDllHelper
	{
		private const string DllAVAirPlay = @"../Resources/Frameworks/libAVAirplay.dylib";

		/// <summary>
		/// paramJsons carries settings as JSON text and callback is a raw pointer; any delegate
		/// behind it must stay referenced while native code may call it.
		/// </summary>
		[DllImport(DllAVAirPlay, EntryPoint = "CaptureOutput", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void CaptureOutput(string deviceWithUniqueID, IntPtr callback, string paramJsons);

		[DllImport(DllAVAirPlay, EntryPoint = "StopOutput", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void StopOutput(string deviceWithUniqueID);

		[DllImport(DllAVAirPlay, EntryPoint = "PlayAudio", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void PlayAudio(string deviceWithUniqueID);

		[DllImport(DllAVAirPlay, EntryPoint = "StopAudio", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void StopAudio(string deviceWithUniqueID);
		
		[DllImport(DllAVAirPlay, EntryPoint = "SetResolution", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetResolution(string deviceWithUniqueID,int width,int height);

		/// <summary>
		/// The frame rate crosses as a double, unlike the int width and height of SetResolution.
		/// </summary>
		[DllImport(DllAVAirPlay, EntryPoint = "SetFrameRate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetFrameRate(string deviceWithUniqueID, double rate);
        
        [DllImport(DllAVAirPlay, EntryPoint = "PlayAudioBuffer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PlayAudioBuffer(IntPtr sampleBuffer);
        
        [DllImport(DllAVAirPlay, EntryPoint = "StopAudioBuffer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopAudioBuffer();
        
        [DllImport(DllAVAirPlay, EntryPoint = "ImageFromSampleBuffer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ImageFromSampleBuffer(IntPtr sampleBuffer);

		[DllImport(DllAVAirPlay, EntryPoint = "SetSessionPreset", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SetSessionPreset(string deviceWithUniqueID, int preset);

		/// <summary>
		/// Marshalled as a struct holding a single native function pointer built from CaptureVideo,
		/// so the delegate assigned there must outlive any native use of it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct AVAirplayCallback
		{
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public AVVideoCaptureCallbackDelegate CaptureVideo;
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void AVVideoCaptureCallbackDelegate(string deviceWithUniqueID, IntPtr video_data, int width, int height);
	}
}
