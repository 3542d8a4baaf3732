/*
 * Bundles the state a window event reports, such as a device, activation, direction, load and view
 * refresh flags, and a device count, with one constructor for each common combination.
 */
using System;
namespace GarroVik
{
    public class ICWindowEventArgs : EventArgs
    {
        /// <summary>
        /// A single instance, built once by the static constructor and shared by every caller; its
        /// properties stay settable.
        /// </summary>
        public readonly static ICWindowEventArgs Empty;
        public int Tag { get; set; }
        public AirDevice Device { get; set; }
        public bool IsActivated { get; set; }
        public bool Downward { get; set; }
        public bool IsFirstLoad { get; set; }
        public AirEventArgs AirEventArgs { get; set; }
        public int DeviceCount { get; set; }
        public ViewKeyEnum RefreshView { get; set; }

        static ICWindowEventArgs()
        {
            Empty = new ICWindowEventArgs();
        }
        public ICWindowEventArgs():base()
        {
        }
        /// <summary>
        /// Copies DeviceCount from e, so e must not be null.
        /// </summary>
        public ICWindowEventArgs(AirEventArgs e)
        {
            this.AirEventArgs = e;
            DeviceCount = e.DeviceCount;
        }
        public ICWindowEventArgs(bool downward):this()
        {
            Downward = downward;
        }
        public ICWindowEventArgs(int tag,bool isActivated):this()
        {
            Tag = tag;
            IsActivated = isActivated;
        }
        public ICWindowEventArgs(int tag) : this()
        {
            Tag = tag;
        }
        public ICWindowEventArgs(int tag, AirDevice device)
        {
            Tag = tag;
            Device = device;
        }
    }
}
