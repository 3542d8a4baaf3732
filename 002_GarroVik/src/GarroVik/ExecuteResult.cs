/*
 * Holds the outcome of an operation: a Code and Message, an optional Value and JsonObject, and a
 * nullable ErrorCode. Once ErrorCode is set, it overrides Code in ReturnCode and makes IsOk false.
 * Otherwise success means Code equals 1.
 */
using SeldeVia;

namespace GarroVik
{
	public class ExecuteResult
	{
		private int _code;

		private string _msg;

		private object _value;

		private int? _errcode;

		private JsonObject _jsonObject;

		public int Code
		{
			get
			{
				return _code;
			}
			set
			{
				_code = value;
			}
		}

		public string Message
		{
			get
			{
				return _msg;
			}
			set
			{
				_msg = value;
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

		public int? ErrorCode
		{
			get
			{
				return _errcode;
			}
			set
			{
				_errcode = value;
			}
		}

		public JsonObject JsonObject
		{
			get
			{
				return _jsonObject;
			}
			set
			{
				_jsonObject = value;
			}
		}

		public bool NoError => !ErrorCode.HasValue;

		public int ReturnCode
		{
			get
			{
				if (ErrorCode.HasValue)
				{
					return ErrorCode.Value;
				}
				return Code;
			}
		}

		public bool IsOk
		{
			get
			{
				// With no error code, success requires Code to equal 1, so the default of 0 set by
				// the parameterless constructor counts as not ok.
				if (!ErrorCode.HasValue)
				{
					return Code == 1;
				}
				return false;
			}
		}

		public ExecuteResult(int code, string message)
		{
			Code = code;
			Message = message;
			Value = null;
		}

		public ExecuteResult()
		{
			Code = 0;
			Message = "";
			Value = null;
		}

		public static ExecuteResult Empty => new ExecuteResult();

		public override string ToString()
		{
			if (Value == null)
			{
				return "";
			}
			return Value.ToString();
		}

		/// <summary>
		/// Only clears Value; the other fields keep their contents.
		/// </summary>
		public void Dispose()
		{
			Value = null;
		}
	}
}
