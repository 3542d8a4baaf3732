/*
 * Defines the event argument types for browser navigation: a cancellable one raised before
 * navigating with the target URL and frame name, one after navigating with the URL, an error
 * variant that adds a message, and a plain message carrier. Each value is set in a constructor and
 * exposed read-only.
 */
using System;

namespace System.Windows.Forms
{
    /// <summary>
    /// Handlers can set the Cancel flag inherited from CancelEventArgs.
    /// </summary>
    public class WebBrowserNavigatingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public WebBrowserNavigatingEventArgs(Uri url, string targetFrameName)
        {
            this.m_Url = url;
            this.m_TargetFrame = targetFrameName;
        }

        public string TargetFrameName
        {
            get
            {
                return this.m_TargetFrame;
            }
        }

        public Uri Url
        {
            get {
                return this.m_Url;
            }
        }


        private string m_TargetFrame;
        private Uri m_Url;
    }

    public class WebBrowserMessageEventArgs : EventArgs
    {
        public WebBrowserMessageEventArgs(string msg) {
            // The empty default is overwritten at once, so a null msg leaves Message null.
            this.m_Message = string.Empty;
            this.m_Message = msg;
        }

        public string Message {
            get
            {
                return this.m_Message;
            }
        }

        private string m_Message;
    }

    public class WebBrowserNavigateErrorEventArgs : WebBrowserNavigatedEventArgs
    {
        /// <summary>
        /// The URL is stored by the base class and read back through the inherited Url property.
        /// </summary>
        public WebBrowserNavigateErrorEventArgs(Uri uri, string errMsg):base(uri)
        {
            this.m_ErrorMsg = string.Empty;
            this.m_ErrorMsg = errMsg;
        }

        public string ErrorMsg
        {
            get
            {
                return this.m_ErrorMsg;
            }
        }

        private string m_ErrorMsg;
    }

    public class WebBrowserNavigatedEventArgs : EventArgs
    {
        public WebBrowserNavigatedEventArgs(Uri url)
        {
            this.m_Url = url;
        }

        public Uri Url
        {
            get
            {
                return this.m_Url;
            }
        }

        private Uri m_Url;
    }
}
