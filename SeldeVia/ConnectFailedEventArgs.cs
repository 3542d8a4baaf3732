/*
 * Carries the error code of a failed device connection to ConnectFailed handlers. A handler can
 * set Retry to make the connect worker try the same device again.
 */
using System;

namespace SeldeVia
{
    public class ConnectFailedEventArgs : System.EventArgs
    {
        private bool retry;

        private kAMDError errorCode;

        public bool Retry
        {
            get
            {
                return retry;
            }

            set
            {
                retry = value;
            }

        }

        public kAMDError ErrorCode
        {
            get
            {
                return errorCode;
            }

            set
            {
                errorCode = value;
            }

        }

        /// <summary>
        /// Retry starts false, so the worker stops after one failed attempt unless a handler sets
        /// it.
        /// </summary>
        public ConnectFailedEventArgs(kAMDError errCode)
        {
            errorCode = errCode;
        }
    }

}
