/*
 * Describes one connect, failed connect or disconnect of a device for ConnectionChanged handlers:
 * the device, its notification id and the action. Only Cancel is writable; on a disconnect,
 * setting it true makes the manager skip disconnecting the device and dropping its worker.
 */
using System;

namespace SeldeVia
{
    public class ConnectionChangedEventArgs : System.EventArgs
    {
        private DeviceAction action;

        private iPhoneDevice device;

        private uint notificationId;

        private bool cancel;

        /// <summary>
        /// Cancel starts false, so the manager goes ahead with a removal unless a handler sets it.
        /// </summary>
        public ConnectionChangedEventArgs(iPhoneDevice device, uint notificationId, DeviceAction action)
        {
            this.device = device;
            this.notificationId = notificationId;
            this.action = action;
        }

        public DeviceAction Action
        {
            get
            {
                return action;
            }

        }

        public bool Cancel
        {
            get
            {
                return cancel;
            }

            set
            {
                cancel = value;
            }

        }

        public iPhoneDevice Device
        {
            get
            {
                return device;
            }

        }

        public uint NotificationID
        {
            get
            {
                return notificationId;
            }

        }
    }

}
