/*
 * Holds the outcome of an HTTP call as event data: the status code plus either the response text
 * or an exception. The copy constructor takes all three values from another result.
 */
using System;
using System.Net;

namespace GarroVik.Qiniu
{
	public class CallRet : EventArgs
	{
		public HttpStatusCode StatusCode { get; protected set; }
		public Exception Exception { get; protected set; }
		public string Response { get; protected set; }

		public bool OK
		{
			// Success means any 2xx status: 204 / 100 is 2, while 302 / 100 is 3.
			get { return (int)StatusCode / 100 == 2; }
		}

		public CallRet (HttpStatusCode statusCode, string response)
		{
			this.StatusCode = statusCode;
			this.Response = response;
		}

		public CallRet (HttpStatusCode statusCode, Exception e)
		{
			this.StatusCode = statusCode;
			this.Exception = e;
		}

		public CallRet (CallRet ret)
		{
			this.StatusCode = ret.StatusCode;
			this.Exception = ret.Exception;
			this.Response = ret.Response;
		}
	}
}
