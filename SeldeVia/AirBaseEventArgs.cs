using System;

namespace SeldeVia
{
    /// <summary>
    /// Data every Air* event carries: the message or value, an error with its code, and where the
    /// event came from.
    /// </summary>
    public class AirBaseEventArgs : EventArgs
    {
        public object Msg { get; set; }

        public object Value { get; set; }

        public string Error { get; set; } = string.Empty;

        public int ErrorCode { get; set; }

        public string ItemKey { get; set; } = string.Empty;

        public string CallFrom { get; set; } = string.Empty;

        public int DeviceCount { get; set; }
    }
}
