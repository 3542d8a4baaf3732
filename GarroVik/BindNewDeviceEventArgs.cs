/*
 * Carries the device involved when a new device is bound, so that handlers of the bind event
 * receive it through one object.
 */
namespace GarroVik
{
    public class BindNewDeviceEventArgs
    {
        private AirDevice mDevice;
        /// <summary>
        /// 执行绑定新设备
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

        public BindNewDeviceEventArgs(AirDevice device)
        {
            Device = device;
        }

    }
}
