/*
 * Declares the native entry points of libAirPlay.dylib. Start takes a handle string, a callback
 * pointer and a parameter string. The other calls act on a handle and device ID pair to stop,
 * release, scale, query arguments or control audio.
 */
using System;
using System.Runtime.InteropServices;

namespace GarroVik
{
    public class libAirPlayDllHelper
    {
        /// <summary>
        /// The bool return uses the default marshaling, which reads a 4-byte BOOL from the native
        /// side.
        /// </summary>
        [DllImportAttribute("../Resources/Frameworks/libAirPlay.dylib", EntryPoint = "Start", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Start(string handle,  IntPtr callback, string paraJsons);

        [DllImportAttribute("../Resources/Frameworks/libAirPlay.dylib", EntryPoint = "Stop", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Stop(string handle, string deviceID);

        [DllImportAttribute("../Resources/Frameworks/libAirPlay.dylib", EntryPoint = "ReleaseHandle", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ReleaseHandle(string handle, string deviceID, bool forced);

        [DllImportAttribute("../Resources/Frameworks/libAirPlay.dylib", EntryPoint = "SetScale", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetScale(string handle, string deviceID, float fRatio);

        /// <summary>
        /// For a string return, the marshaler copies the native text and then frees the native
        /// buffer, so the library must allocate that buffer with an allocator compatible with that
        /// release.
        /// </summary>
        [DllImportAttribute("../Resources/Frameworks/libAirPlay.dylib", EntryPoint = "GetAirplayArgs", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetAirplayArgs(string handle, string deviceID);

        [DllImportAttribute("../Resources/Frameworks/libAirPlay.dylib", EntryPoint = "PlayAudio", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PlayAudio(string handle, string deviceID);

        [DllImportAttribute("../Resources/Frameworks/libAirPlay.dylib", EntryPoint = "PauseAudio", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PauseAudio(string handle, string deviceID);

        [DllImportAttribute("../Resources/Frameworks/libAirPlay.dylib", EntryPoint = "StopAudio", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopAudio(string handle, string deviceID);
    }
}
