/*
 * Two callback tables, each grouping delegates of LibStreamDll callback types so they can be
 * handed over as one struct. Both begin with the same five callbacks. DaemonStructs adds renderer
 * and display-devices callbacks, and LivingStructs adds a streaming callback.
 */
using System.Runtime.InteropServices;

namespace GarroVik
{
    /// <summary>
    /// Sequential layout keeps fields in declaration order when marshalled, so adding or reordering
    /// fields changes the layout the receiver reads.
    /// </summary>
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

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LivingStructs
    {
        public LibStreamDll.databinarymessage_callback_t onDataBinaryMessage;
        public LibStreamDll.failture_callback_t onFailture;
        public LibStreamDll.statcomplete_callback_t onStatsComplete;
        public LibStreamDll.iceconnectionchange_callback_t onIceConnectionChange;
        public LibStreamDll.screen_capturer_callback_t onScreenCapturer;
        public LibStreamDll.liver_streaming_callback_t onLiverStreaming;
    }
    
}
