/*
 * Pairs a device with either an icon image or an image file path; each constructor sets one and
 * leaves the other null.
 */
using System;
using Foundation;
using AppKit;

namespace GarroVik
{
	public class AirDeviceIconArgs : EventArgs
	{
		public AirDevice Device { get; set; }
		public String DeviceImageFile { get; set; }
		public NSImage Icon { get; set; }
		public AirDeviceIconArgs (AirDevice dev, NSImage icon)
		{
			this.Device = dev;
			this.Icon = icon;
		}
		public AirDeviceIconArgs (AirDevice dev, String imgfile)
		{
			this.Device = dev;
			this.DeviceImageFile = imgfile;
		}
	}
}
