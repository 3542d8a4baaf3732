/*
 * Event arguments for an operation result with an error code, message, value and device; by
 * default the error code is 0 and the message is empty.
 */
namespace GarroVik
{
	using System;

	public class ExecuteResultArgs : EventArgs
	{
		public long ErrorCode { get; set; }

		public string ErrorMsg { get; set; }

		public object Value { get; set; }

		public AirDevice Device { get; set; }

		public ExecuteResultArgs()
		{
			this.ErrorCode = 0L;
			this.ErrorMsg = "";
			this.Value = null;
		}

		public ExecuteResultArgs(string value)
			: this()
		{
			this.Value = value;
		}
	}
}
