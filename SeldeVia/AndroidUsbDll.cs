/*
 * Binds a native library (libscrcpy) for driving an Android device from managed code. Static
 * P/Invoke calls start and stop a session, inject mouse, wheel, key and text input, and adjust
 * display and scale. Callers also register delegates through which the library reports video
 * frames, disconnects and clipboard text. Key and text input go through the two public wrappers at
 * the end, because their raw entry points are private; text is sent as pinned UTF-8 bytes with an
 * explicit length.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Serilog;
namespace SeldeVia
{
    public class AndroidUsbDll
    {

        /// <summary>
        /// These paths are relative (they start with ..), so what they point to depends on the
        /// directory they are resolved against.
        /// </summary>
        public const string ADB = "../Resources/Script/adb";
        public const string AndroidServer = "../Resources/Script/android_server";


        /// <summary>
        /// CharSet.Unicode makes the marshaler read udid as a UTF-16 string; hVideoData is raw
        /// native memory, described only by rowSize, imgWidth and imgHeight.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void Android_VideoCallback_Delegate(IntPtr hUserData, string udid, IntPtr hVideoData, int rowSize, int imgWidth, int imgHeight, Int64 packet_timestamp);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void Android_VideoCallback_Disconnect_Delegate(IntPtr hUserData, string udid);

        /// <summary>
        /// Clipboard text arrives as a UTF-16 string together with a separate length value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void Android_SetClipboard_Delegate(string text, int len);


        /// <summary>
        /// Without a CharSet, these imports marshal string arguments with the default ANSI setting,
        /// unlike the Unicode callback delegates above.
        /// </summary>
        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "setenv", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setenv(string name, string path, int flag);


        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "start_android", CallingConvention = CallingConvention.Cdecl)]
        public static extern int start_android(string argv);

        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "stop_android", CallingConvention = CallingConvention.Cdecl)]
        public static extern void stop_android(string serial);

        /// <summary>
        /// The result is a raw pointer that the caller decodes. SetLastError saves the native error
        /// code, which Marshal.GetLastWin32Error can read afterwards.
        /// </summary>
        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "device_info", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr device_info();

        /// <summary>
        /// If the library keeps the delegate for later calls, the caller must keep its own
        /// reference alive, because the garbage collector cannot see the native copy.
        /// </summary>
        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "Android_Clipboard", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Android_Clipboard(Android_SetClipboard_Delegate setClipboard);

        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "mouse_action", CallingConvention = CallingConvention.Cdecl)]
        public static extern void mouse_action(int action, int x, int y, int pointer_id);


        /// <summary>
        /// This entry point is private; callers reach it through keycode_action_string.
        /// </summary>
        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "keycode_action", CallingConvention = CallingConvention.Cdecl)]
        static extern void keycode_action(AndroidKeyCode keycode, int actions, string name);

        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "set_display", CallingConvention = CallingConvention.Cdecl)]
        public static extern void set_display(int fps, int max_height);

        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "mouse_wheel", CallingConvention = CallingConvention.Cdecl)]
        public static extern void mouse_wheel(int upordown);

        /// <summary>
        /// This entry point is private; text_input_string fills in the byte pointer and the byte
        /// count.
        /// </summary>
        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "text_input", CallingConvention = CallingConvention.Cdecl)]
        static extern void text_input(IntPtr strText, int iLen);


        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "Android_SetScaleRatio", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Android_SetScaleRatio(float sacle);

        /// <summary>
        /// Registration pairs the frame delegate with an IntPtr of user data, and the same
        /// keep-alive rule as for the clipboard delegate applies.
        /// </summary>
        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "Android_VideoCallback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Android_VideoCallback(Android_VideoCallback_Delegate hFuncVideo, IntPtr hUserData);

        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "Android_VideoDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Android_VideoDisconnect(Android_VideoCallback_Disconnect_Delegate hFuncVideo, IntPtr hUserData);

        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "set_power_mode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void set_power_mode();
        [DllImport("../Resources/Frameworks/libscrcpy.dylib", EntryPoint = "to_expand_notification_panel", CallingConvention = CallingConvention.Cdecl)]
        public static extern void to_expand_notification_panel();

        public static void keycode_action_string(AndroidKeyCode keycode, int actions, string name)
        {
            keycode_action(keycode, actions, name);
        }
        /// <summary>
        /// The count passed is in bytes, not characters: "é" encodes to 2 UTF-8 bytes, so iLen is
        /// 2.
        /// </summary>
        public static void text_input_string(string strText)
        {
            // Null or empty text returns before any native call is made.
            if (string.IsNullOrEmpty(strText))
            {
                return;
            }
            var data = Encoding.UTF8.GetBytes(strText);
            // Pinning stops the garbage collector from moving the array while native code reads
            // from its address.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                IntPtr bt = Marshal.UnsafeAddrOfPinnedArrayElement(data, 0);
                if (bt != IntPtr.Zero)
                {
                    text_input(bt, data.Length);
                }
            }
            finally
            {
                // This runs even if the native call throws, so the pin is always released.
                handle.Free();
            }
        }
    }
}
