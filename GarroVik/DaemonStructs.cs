/*
 * Bundles seven LibStreamDll callback delegates in sequential layout, so they can be handed to
 * native code as one struct. While native code can still call these callbacks, each delegate must
 * stay referenced on the managed side. Otherwise the garbage collector may reclaim it.
 */
using System.Runtime.InteropServices;

namespace GarroVik
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DaemonStructs
    {
        public LibStreamDll.databinarymessage_callback_t onDataBinaryMessage;
        public LibStreamDll.failture_callback_t onFailture;
        public LibStreamDll.statcomplete_callback_t onStatsComplete;
        public LibStreamDll.iceconnectionchange_callback_t onIceConnectionChange;
        public LibStreamDll.screen_capturer_callback_t onScreenCapturer;
        public LibStreamDll.screen_renderer_callback_t onScreenRenderer;
        public LibStreamDll.screen_display_devices_callback_t OnDisplayDevices;
    }
}
