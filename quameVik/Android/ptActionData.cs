/*
 * Pairs a device ID and a frame type with a raw byte payload.
 */
using System;

namespace quameVik.Android
{
    #region PeerTalk queue unit
    public class ptActionData
    {
        public string DeviceID = string.Empty;
        public ptFrameType Type;
        public byte[] Data;
    }
    #endregion
}
