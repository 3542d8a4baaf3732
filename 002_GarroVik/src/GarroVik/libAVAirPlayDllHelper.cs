/*
 * Declares the native entry points of libAVAirplay.dylib for per-device capture and playback
 * control, most of them keyed by a device unique ID string. It also defines a Cdecl callback type
 * through which native code hands back video frames as a raw pointer with a width and height.
 * Every import uses Cdecl and SetLastError, so the native error code can be read with
 * Marshal.GetLastWin32Error right after a call. String arguments use the default ANSI marshaling.
 */
using System;
using System.Runtime.InteropServices;

namespace GarroVik
{
    public class libAVAirPlayDllHelper
    {
        
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct AVAirplayCallback
        {
            /// <summary>
            /// When this struct is marshaled, the delegate becomes a native function pointer. The
            /// garbage collector does not track that copy, so the managed delegate must stay
            /// referenced for as long as native code may call it.
            /// </summary>
            public AVVideoCaptureCallbackDelegate CaptureVideo;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AVVideoCaptureCallbackDelegate(string deviceWithUniqueID, IntPtr video_data, int width, int height);

        /// <summary>
        /// The library path is relative, so it resolves against the directory the runtime's loader
        /// searches from. The callback is passed as an untyped pointer, so the caller does the
        /// marshaling.
        /// </summary>
        [DllImportAttribute("../Resources/Frameworks/libAVAirplay.dylib", EntryPoint = "CaptureOutput", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CaptureOutput(string deviceWithUniqueID, IntPtr callback, string paramJsons);

        [DllImportAttribute("../Resources/Frameworks/libAVAirplay.dylib", EntryPoint = "StopOutput", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopOutput(string deviceWithUniqueID);

        [DllImportAttribute("../Resources/Frameworks/libAVAirplay.dylib", EntryPoint = "PlayAudio", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PlayAudio(string deviceWithUniqueID);


        [DllImportAttribute("../Resources/Frameworks/libAVAirplay.dylib", EntryPoint = "StopAudio", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopAudio(string deviceWithUniqueID);

        [DllImportAttribute("../Resources/Frameworks/libAVAirplay.dylib", EntryPoint = "SetResolution", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetResolution(string deviceWithUniqueID, int width, int height);

        [DllImportAttribute("../Resources/Frameworks/libAVAirplay.dylib", EntryPoint = "SetFrameRate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetFrameRate(string deviceWithUniqueID, double rate);
        
        /// <summary>
        /// PlayAudioBuffer, StopAudioBuffer and ImageFromSampleBuffer take no device ID and work on
        /// a sample buffer pointer alone.
        /// </summary>
        [DllImportAttribute("../Resources/Frameworks/libAVAirplay.dylib", EntryPoint = "PlayAudioBuffer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PlayAudioBuffer(IntPtr sampleBuffer);

        [DllImportAttribute("../Resources/Frameworks/libAVAirplay.dylib", EntryPoint = "StopAudioBuffer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopAudioBuffer();


        [DllImportAttribute("../Resources/Frameworks/libAVAirplay.dylib", EntryPoint = "ImageFromSampleBuffer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ImageFromSampleBuffer(IntPtr sampleBuffer);

        [DllImportAttribute("../Resources/Frameworks/libAVAirplay.dylib", EntryPoint = "SetSessionPreset", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSessionPreset(string deviceWithUniqueID, int preset);
        
    }
}
