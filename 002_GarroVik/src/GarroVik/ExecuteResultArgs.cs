/*
 * Event data carrying an error code and message, an optional Value and the AirDevice involved.
 * Both constructors start from error code 0 and an empty message.
 */
using System;

namespace GarroVik
{
	public class ExecuteResultArgs : EventArgs
	{
		private long _errorCode;

		private string _errorMsg;

		private object _value;

		private AirDevice _device;

		public long ErrorCode
		{
			get
			{
				return _errorCode;
			}
			set
			{
				_errorCode = value;
			}
		}

		public string ErrorMsg
		{
			get
			{
				return _errorMsg;
			}
			set
			{
				_errorMsg = value;
			}
		}

		public object Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		public AirDevice Device
		{
			get
			{
				return _device;
			}
			set
			{
				_device = value;
			}
		}

		public ExecuteResultArgs()
		{
			ErrorCode = 0L;
			ErrorMsg = "";
			Value = null;
		}

		/// <summary>
		/// Runs the parameterless constructor first, then stores the string as Value.
		/// </summary>
		public ExecuteResultArgs(string value)
			: this()
		{
			Value = value;
		}
	}
}
