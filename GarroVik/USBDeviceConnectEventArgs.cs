/*
 * Event payload derived from EventArgs that carries a device and two flags; none is set by
 * construction, so the raiser must assign each property before handing it on.
 */
using System;

namespace GarroVik
{
	public class USBDeviceConnectEventArgs : EventArgs
	{
		private bool connected;

		private AirDevice device;

		private bool isRefresh;

		public bool Connected
		{
			get
			{
				return connected;
			}
			set
			{
				connected = value;
			}
		}

		public AirDevice Device
		{
			get
			{
				return device;
			}
			set
			{
				device = value;
			}
		}

		public bool IsRefresh
		{
			get
			{
				return isRefresh;
			}
			set
			{
				isRefresh = value;
			}
		}
	}
}
