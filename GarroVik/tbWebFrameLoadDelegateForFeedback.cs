/*
 * WebKit frame load delegate that relays load progress through public handler fields and
 * intercepts client redirects to the app's custom URL scheme. It also publishes the web view to
 * page script as TBWebView and can resize the window to fit the loaded document. The handler
 * fields start as empty lambdas, so a null check matters only if a caller assigns null. The
 * failed-load handler and the resize are posted to the main thread, while the start and finish
 * handlers run on the calling thread.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using WebKit;
using ObjCRuntime;
using Serilog;

namespace GarroVik
{
    public class tbWebFrameLoadDelegateForFeedback : WebFrameLoadDelegate
    {
        public tbWebFrameLoadDelegateForFeedback(bool autoSize)
        {
            AutoSize = autoSize;
        }
        public bool AutoSize { get; set; }

        public EventHandler OnCommitedLoad = (a, b) => 
        {
            
        };
        public EventHandler OnFinishedLoad = (a, b) =>
        {

        };
        public EventHandler OnProvisionalLoad = (a, b) =>
        {

        };

        public EventHandler OnFailedProvisionalLoad = (a, b) => 
        {

        };

        public EventHandler<tbNSEventArgs> OnPerformClientRedirect = (a, b) =>
        {

        };

        public override void WindowScriptObjectAvailable(WebView webView, WebScriptObject windowScriptObject)
        {

        }

        public override void WillPerformClientRedirect(WebView sender, NSUrl toUrl, double secondsDelay, NSDate fireDate, WebFrame forFrame)
        {
            if (toUrl != null)
            {
                var url = toUrl.AbsoluteUrl.ToString();
                // Stripping the prefix and the key turns "…triggerActive?operation=5" into "5",
                // which closes the window. Any other triggerActive value leaves url without the
                // scheme prefix, so neither branch below matches and nothing else happens.
                if (url.StartsWith("garrovik://triggerActive?", StringComparison.OrdinalIgnoreCase))
                {
                    url = url.Substring("garrovik://triggerActive?".Length);
                    // Replace removes "operation=" wherever it occurs, leaving only the value for
                    // comparison.
                    url = url.Replace("operation=", "");
                    if (url == "5")
                    {
                        sender.Window.Close();
                        return;
                    }
                }
                // registerAction and loginAction redirects are passed on with the original NSUrl.
                // Any other redirect into the custom scheme stops the main frame instead of being
                // followed.
                if (url.StartsWith("garrovik://registerAction/?", StringComparison.OrdinalIgnoreCase) || url.StartsWith("garrovik://loginAction?",StringComparison.OrdinalIgnoreCase))
                {
                    onPerformClientRedirect(toUrl);
                }
                else if (url.StartsWith("garrovik://", StringComparison.OrdinalIgnoreCase))
                {
                    sender.MainFrame.StopLoading();
                }
            }
        }

        void onPerformClientRedirect(NSUrl url)
        {
            if (OnPerformClientRedirect != null)
            {
                OnPerformClientRedirect(this, new tbNSEventArgs(url));
            }
        }


        public override void ClearedWindowObject(WebView webView, WebScriptObject windowObject, WebFrame forFrame)
        {
            // Runs each time a frame's window object is reset. It sets the property on the web
            // view's main window object rather than on the windowObject argument, so page script
            // can reach the view as TBWebView.
            webView.WindowScriptObject.SetValueForKey(webView, new NSString("TBWebView"));
        }

        public override void StartedProvisionalLoad(WebView sender, WebFrame forFrame)
        {
            try
            {
                if (OnProvisionalLoad != null)
                {
                    OnProvisionalLoad(sender, EventArgs.Empty);
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "tbWebFrameLoadDelegateForFeedback.FinishedLoad");
            }
        }

        public override void FailedProvisionalLoad(WebView sender, NSError error, WebFrame forFrame)
        {
            try
            {
                // Only the posting is inside the try, so an exception the handler throws later on
                // the main thread is not caught here.
                BeginInvokeOnMainThread(() =>
                {
                    if (OnFailedProvisionalLoad != null)
                    {
                        OnFailedProvisionalLoad(sender, EventArgs.Empty);
                    }
                });

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbWebFrameLoadDelegateForFeedback.FinishedLoad");
            }
        }

        public override void FinishedLoad(WebView sender, WebFrame forFrame)
        {
            try
            {
                if (AutoSize)
                {
                    BeginInvokeOnMainThread(() =>
                    {
                        // Subframe loads are ignored, and only the main frame's completion resizes
                        // the window.
                        if(forFrame.Equals(sender.MainFrame))
                        {
                             
                            var newFrame = forFrame.FrameView.DocumentView.Frame;
                            var orginalFrame = sender.Frame;
                            // A 500 by 700 document in a 400 by 600 view grows the window by 100
                            // each way, and a smaller document shrinks it.
                            nfloat width = newFrame.Width - orginalFrame.Width;
                            nfloat height = newFrame.Height - orginalFrame.Height;
                            // Sizable width and height masks make the web view and its superview
                            // follow the window's new size.
                            sender.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
                            sender.Superview.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

                            var frame = sender.Window.Frame;
                            // The origin is kept, and because window frames have their origin at
                            // the bottom left, added height extends the window upward.
                            sender.Window.SetFrame(new CGRect(frame.X, frame.Y, frame.Width + width, frame.Height + height), true);
                            // Scrolling is turned off once the window has been sized to the
                            // document.
                            sender.MainFrame.FrameView.AllowsScrolling = false;

                        }
                     
                     

                    });
                }

                // The resize is only posted, so this handler may run before the window has changed
                // size.
                if (OnFinishedLoad != null)
                {
                    OnFinishedLoad(sender, EventArgs.Empty);
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbWebFrameLoadDelegateForFeedback.FinishedLoad");
            }
        }
    }
}
