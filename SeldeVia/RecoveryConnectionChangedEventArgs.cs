/*
 * Carries a recovery-mode device and whether it connected or disconnected to
 * RecoveryConnectionChanged handlers. Both values are fixed at construction, and the internal
 * constructor limits who can create it.
 */
using System;

namespace SeldeVia
{
    public class RecoveryConnectionChangedEventArgs : System.EventArgs
    {
        private DeviceAction action;

        private iPhoneRecoveryDevice device;

        internal RecoveryConnectionChangedEventArgs(iPhoneRecoveryDevice device, DeviceAction action)
        {
            this.device = device;
            this.action = action;
        }

        public DeviceAction Action
        {
            get
            {
                return action;
            }

        }

        public iPhoneRecoveryDevice Device
        {
            get
            {
                return device;
            }

        }
    }

}
