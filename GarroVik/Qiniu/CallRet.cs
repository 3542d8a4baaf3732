/*
 * Carries the outcome of an HTTP call as event arguments: the status code plus either a response
 * body or an exception. OK is true for any 2xx status, for example 204 / 100 = 2. The copy
 * constructor lets a subclass wrap an existing result.
 */
using System;
using System.Net;

namespace GarroVik.Qiniu
{
    public class CallRet : System.EventArgs
    {
        public HttpStatusCode StatusCode { get; protected set; }
        public System.Exception Exception { get; protected set; }
        public string Response { get; protected set; }
        public bool OK
        {
            get
            {
                return (int)StatusCode / 100 == 2;
            }
        }

        public CallRet(HttpStatusCode statusCode, string response)
        {
            this.StatusCode = statusCode;
            this.Response = response;
        }
        public CallRet(HttpStatusCode statusCode, Exception e)
        {
            this.StatusCode = statusCode;
            this.Exception = e;
        }

        public CallRet(CallRet ret)
        {
            this.StatusCode = ret.StatusCode;
            this.Exception = ret.Exception;
            this.Response = ret.Response;
        }
    }
}
