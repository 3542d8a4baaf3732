/*
 * Carries the device involved when a device is unbound, so that handlers of the unbind event
 * receive it through one object.
 */
namespace GarroVik
{
    public class UnbindDeviceEventArgs
    {
        private AirDevice mDevice;
        /// <summary>
        /// 解绑的设备
        /// </summary>
        public AirDevice Device
        {
            get
            {
                return mDevice;
            }
            set
            {
                mDevice = value;
            }
        }

        public UnbindDeviceEventArgs(AirDevice device)
        {
            Device = device;
        }

    }
}
