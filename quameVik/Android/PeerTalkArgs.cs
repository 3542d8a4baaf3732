/*
 * Event data carrying a device ID, connection state, error code and message, frame type, received
 * text and share code.
 */
using System;

namespace quameVik.Android
{
    public class PeerTalkArgs:EventArgs
    {
        public string DeviceID = string.Empty;
        public bool IsConnected;
        public ptErrorCode ErrCode;
        public string ErrMsg = string.Empty;
        public ptFrameType Type;
        public string RecvMsg = string.Empty;
        public string ShareCode = string.Empty;
    }
}
