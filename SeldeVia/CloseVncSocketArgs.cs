/*
 * Event data for a closed VNC socket, carrying whether the close came from a timeout and an error
 * code, both set by the constructor and writable afterwards.
 */
using System;

namespace SeldeVia
{
    public class CloseVncSocketArgs : EventArgs
    {
        private bool _isTimeout;
        public bool IsTimeout { get { return _isTimeout; } set { _isTimeout = value; } }

        private int _errorCode;
        public int ErrorCode { get { return _errorCode; } set { _errorCode = value; } }
        
        public CloseVncSocketArgs( bool isTimeout, int errorCode)
        {
            this.IsTimeout = isTimeout;
            this.ErrorCode = errorCode;
        }
    }
}
