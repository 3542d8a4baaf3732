/*
 * Extends the base event arguments with a device and a message type. The constructors cover a
 * call-site tag, an item key, an error code with its text, or a message type with an optional
 * message, device and error text.
 */
using System;
using SeldeVia;
using Foundation;

namespace GarroVik
{
	public class AirEventArgs : AirBaseEventArgs
	{
		public AirEventArgs() : base()
		{
		}
		public AirEventArgs(String callFrom)
		{
			base.CallFrom = callFrom;
		}
		public AirEventArgs(String callFrom, String itemKey)
		{
			base.CallFrom = callFrom;
			base.ItemKey = itemKey;
		}
		public AirEventArgs(int errCode, String errMsg)
		{
			base.ErrorCode = errCode;
			base.Error = errMsg;
		}

		AirDevice mDevice;
		public AirDevice Device
		{
			get { return mDevice; }
			set { mDevice = value; }
		}

		AirMsgType mType;
		public AirMsgType Type
		{
			get { return mType; }
			set { mType = value; }
		}
		
		public AirEventArgs(AirMsgType t)
		{
			this.mType = t;
		}
		public AirEventArgs(AirMsgType t, Object msg) : this(t)
		{
			this.Msg = msg;
		}
		public AirEventArgs(AirMsgType t, Object msg, AirDevice dev) : this(t,msg)
		{
			this.mDevice = dev;
		}
		/// <summary>
		/// Chains through the shorter constructors, so type, message and device are set in that
		/// order before the error text.
		/// </summary>
		public AirEventArgs(AirMsgType t, Object msg, AirDevice dev, String errMsg)
			: this(t,msg,dev)
		{
		  base.Error = errMsg;
		}
	}
}
