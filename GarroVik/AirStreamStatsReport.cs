/*
 * Holds one stream statistics sample: timing and jitter, byte, packet and frame counters, frame
 * size, clock rate, codec, and the local and remote candidate details. Sequential layout makes the
 * field order part of how the struct is marshaled, so reordering fields or changing a field's type
 * changes how a native buffer is read.
 */
using System;
using System.Runtime.InteropServices;

namespace GarroVik
{

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct AirStreamStatsReport
    {
        public double last_packet_received_timestamp;
        public double jitter;
        public long timestamp_us;
        public UInt64 bytes_sent;
        public UInt64 bytes_received;
        public UInt32 packets_lost;
        public UInt32 packets_received;
        public UInt32 frame_width;
        public UInt32 frame_height;
        public UInt32 frames_received;
        public UInt32 frames_decoded;
        public UInt32 clock_rate;
        public string codec_mimeType;

        public string kind;
        public string local_ip;
        public string local_candidateType;
        public string local_protocol;
        public string remote_ip;
        public string remote_candidateType;
        public string remote_protocol;
    }
}
