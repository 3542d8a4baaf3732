/*
 * Carries a device plus either a status value or a property name, optionally with an integer
 * value; MsgType and any member a constructor skips keep their defaults unless the caller assigns
 * them.
 */
using System;
using SeldeVia;
using Foundation;
using AppKit;

namespace GarroVik
{
	public  class AirDeviceStatusArgs:EventArgs
	{
		public String PropertyName { get; set;}
		public AirMsgType MsgType { get; set;}
		public int Value {get;set;}
		public AirDevice Device { get; set;}
		public AirDeviceStatus Status { get; set;}

		public AirDeviceStatusArgs(AirDevice dev, AirDeviceStatus status)
		{
			this.Device = dev;
			this.Status = status;
		}
		public AirDeviceStatusArgs(AirDevice dev, String propName)
		{
			this.Device = dev;
			this.PropertyName = propName;
		}
		public AirDeviceStatusArgs(AirDevice dev, String propName,int value) : this(dev,propName)
		{
			this.Value = value;
		}
	}
}
