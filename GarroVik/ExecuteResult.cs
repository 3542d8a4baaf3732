/*
 * Holds an operation's outcome as a code, message and value. A set ErrorCode overrides Code, so
 * ReturnCode returns it and IsOk is false.
 */
namespace GarroVik
{
	using SeldeVia;

	public class ExecuteResult
	{
		public const int SUCCESS = 1;

		public int Code { get; set; }

		public string Message { get; set; }

		public object Value { get; set; }

		public int? ErrorCode { get; set; }

		public JsonObject JsonObject { get; set; }

		public bool NoError
		{
			get
			{
				return !this.ErrorCode.HasValue;
			}
		}

		public int ReturnCode
		{
			get
			{
				if (this.ErrorCode.HasValue)
				{
					return this.ErrorCode.Value;
				}

				return this.Code;
			}
		}

		public bool IsOk
		{
			get
			{
				if (this.ErrorCode.HasValue)
				{
					return false;
				}

				// Without an error, only Code 1, matching SUCCESS, counts as success; the default
				// constructor's 0 does not.
				return this.Code == 1;
			}
		}

		public ExecuteResult(int code, string message)
		{
			this.Code = code;
			this.Message = message;
			this.Value = null;
		}

		public ExecuteResult()
		{
			this.Code = 0;
			this.Message = "";
			this.Value = null;
		}

		public static ExecuteResult Empty
		{
			get
			{
				// Returns a new instance on every read, so callers never share one.
				return new ExecuteResult();
			}
		}

		public override string ToString()
		{
			if (this.Value == null)
			{
				return "";
			}

			return this.Value.ToString();
		}

		public void Dispose()
		{
			this.Value = null;
		}
	}
}
