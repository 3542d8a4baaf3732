using System;

namespace SeldeVia
{
    public class DFUConnectionChangedEventArgs : System.EventArgs
    {
        private DeviceAction action;

        private iPhoneDFUDevice device;

        internal DFUConnectionChangedEventArgs(iPhoneDFUDevice device, DeviceAction action)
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

        public iPhoneDFUDevice Device
        {
            get
            {
                return device;
            }

        }
    }

}
