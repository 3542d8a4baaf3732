/*
 * Groups the LibStreamDll callbacks for remote video and audio, data messages, stats, failures,
 * ICE changes, frame resolution and completion into one struct with sequential layout, so field
 * order is part of its marshalled layout.
 */
using System.Runtime.InteropServices;
namespace GarroVik
{
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
    public struct WorkStructs
    {
        public LibStreamDll.multimedia_callback_t remote_video_cbk;
        public LibStreamDll.databinarymessage_callback_t data_msg_cbk;
        public LibStreamDll.statcomplete_callback_t stat_cbk;
        public LibStreamDll.mqtt_failture_callback_t failure_cbk;
        public LibStreamDll.iceconnectionchange_callback_t icechange_cbk;
        public LibStreamDll.resolution_callback_t frame_cbk;
        public LibStreamDll.audiotrack_callback_t remote_audio_cbk;
        public LibStreamDll.full_over_callback_t over_cbk;
    }
}
