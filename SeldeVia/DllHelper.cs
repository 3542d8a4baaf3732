/*
 * Declares static P/Invoke bindings into one native library for two features. The first is a
 * Bluetooth input service: it is initialized, published or unpublished, and connected to clients,
 * and control, key, touch and mouse events are sent to those clients. The second watches the
 * pasteboard and tracks connected devices. Both features report back through print and
 * status-changed delegates, each registered together with an IntPtr. The Bluetooth bindings
 * marshal strings with the default character set, while the pasteboard device-id bindings send
 * UTF-16.
 */
using System;
using System.Runtime.InteropServices;
namespace SeldeVia
{
    public class DllHelper
    {
        #region BLE

        /// <summary>
        /// Each import names the library by a relative path. SetLastError on the BLE entries lets
        /// Marshal.GetLastWin32Error read the native error code after each call.
        /// </summary>
        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_Initialize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIH_Initialize();

        /// <summary>
        /// A bool return uses default marshaling, which reads a 4-byte native integer where zero
        /// means false.
        /// </summary>
        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_PublishService", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DIH_PublishService();

        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_UnpublishService", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DIH_UnpublishService();

        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_IsOpenBluetooth", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DIH_IsOpenBluetooth();

        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_CheckPeripheralRoleSupport", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DIH_CheckPeripheralRoleSupport();

        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_SendControlEvent", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIH_SendControlEvent(string clientId, ushort ctrl);

        /// <summary>
        /// hidUsageScanCode is a single byte, so only codes 0 through 255 can be passed.
        /// </summary>
        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_SendKeyEvent", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIH_SendKeyEvent(string clientId, uint keyEvent, byte hidUsageScanCode);

        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_SendTouchEvent", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIH_SendTouchEvent(string clientId, uint touch, float x, float y);

        /// <summary>
        /// Coordinates are sent as floats; wheel is an sbyte, so one step ranges from -128 to 127.
        /// </summary>
        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_SendMouseEvent", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIH_SendMouseEvent(string clientId, uint button, float x, float y, sbyte wheel);


        /// <summary>
        /// This sends the same kind of event with 16-bit coordinates, so x and y must fit within
        /// -32768 to 32767.
        /// </summary>
        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_SendMouseEvent2", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIH_SendMouseEvent2(string clientId, uint button, short x, short y, sbyte wheel);




        /// <summary>
        /// If the library stores these delegates, the caller must keep references to them, since
        /// the garbage collector cannot see native copies.
        /// </summary>
        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_PrintCallback", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIH_PrintCallback(DIH_PrintCallback_Delegate hFuncPrint, IntPtr hObject);

        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_StatusChangedCallback", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIH_StatusChangedCallback(DIH_ConnectChangedCallback_Delegate hFuncConnectChanged, IntPtr hObject);

        /// <summary>
        /// For a string return, the marshaler copies the native characters and then frees the
        /// returned buffer, so the library must hand back memory that can be freed that way.
        /// </summary>
        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_GetBluetoothName", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern string DIH_GetBluetoothName();

        /// <summary>
        /// This is returned as a raw pointer; nothing here reads or frees it.
        /// </summary>
        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_ListBluetoothClients", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr DIH_ListBluetoothClients();

        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_Connect", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIH_Connect(string deviceId);

        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_DisConnect", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIH_DisConnect(string deviceId);

        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "DIH_IsConnected", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DIH_IsConnected(string deviceId);
        #endregion	//end BLE


        #region PasteBoard
        /// <summary>
        /// The pasteboard imports omit SetLastError, so no native error code is captured after
        /// them.
        /// </summary>
        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "PB_StartWatching", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PB_StartWatching();

        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "PB_StopWatching", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PB_StopWatching();

        /// <summary>
        /// CharSet.Unicode sends deviceId as UTF-16, while DIH_Connect and the other BLE imports
        /// use default ANSI marshaling, so the same id reaches the two feature sets in different
        /// encodings.
        /// </summary>
        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "PB_Connected", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PB_Connected(string deviceId);

        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "PB_Disconnected", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PB_Disconnected(string deviceId);

        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "PB_IsConnected", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PB_IsConnected(string deviceId);

        /// <summary>
        /// These reuse the BLE delegate types, so one handler can serve the print and status
        /// callbacks of both features.
        /// </summary>
        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "PB_PrintCallback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PB_PrintCallback(DIH_PrintCallback_Delegate hFuncPrint, IntPtr hObject);

        [DllImport("../Resources/Frameworks/libDIHConfig.dylib", EntryPoint = "PB_StatusChangedCallback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PB_StatusChangedCallback(DIH_ConnectChangedCallback_Delegate hFuncConnectChanged, IntPtr hObject);

        #endregion  //End Pasteboard

    }
}
