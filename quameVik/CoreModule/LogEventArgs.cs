/*
 * Event data holding a log directory and a message. Both start as empty strings, and the
 * two-argument constructor replaces them with its arguments, including null.
 */
using System;

namespace quameVik.CoreModule
{
    public class LogEventArgs : EventArgs
    {
        public string LogDir;
        public string LogMsg;


        public LogEventArgs()
        {
            LogDir = string.Empty;
            LogMsg = string.Empty;
        }

        public LogEventArgs(string logDir, string logMsg)
        {
            LogDir = string.Empty;
            LogMsg = string.Empty;
           
            this.LogDir = logDir;
            this.LogMsg = logMsg;
        }
    }
}
