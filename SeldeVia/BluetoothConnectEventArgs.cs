using System;

namespace SeldeVia
{
    public class BluetoothConnectEventArgs : EventArgs
    {
        public bool Connected { get; set; }

        /// <summary>
        /// Which call raised the event, for the log.
        /// </summary>
        public string EventSource { get; set; } = string.Empty;
    }
}
