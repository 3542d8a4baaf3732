using System;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik

{
    /// <summary>
    /// Single shared instance that writes text to the general pasteboard and, through GetClipboard,
    /// passes new pasteboard text to the connected phone.
    /// </summary>
    public class PasteboardWatcher : NSObject
    {
        private AirSocket airSocket;
        private NSPasteboard pasteboard;
        private nint lastChangeCount;
        private Timer pasteboardTimer;

        private static PasteboardWatcher shareWatcher = null;
        private static object sharelocked = new object();

        public static PasteboardWatcher ShareWatcher
        {
            get
            {
                // The lock makes concurrent first calls produce one instance.
                lock (sharelocked)
                {
                    if (shareWatcher == null)
                    {
                        shareWatcher = new PasteboardWatcher();
                    }

                    return shareWatcher;
                }
            }
        }

        private PasteboardWatcher()
        {
            // AppKit pasteboard access is done on the main thread; from another thread creation is
            // posted there, so pasteboard may still be null briefly.
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(delegate ()
                {
                    CreagePasteboard();
                });
            }
            else
            {
                CreagePasteboard();
            }
        }

        private void CreagePasteboard()
        {
            try
            {
                pasteboard = NSPasteboard.GeneralPasteboard;
                // Records the current change count so text already present is not treated as new.
                lastChangeCount = pasteboard.ChangeCount;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "PasteboardWatcher.CreagePasteboard");
            }

        }

        public void StartPolling(AirSocket socket)
        {
        }

        public void Stop()
        {
            if (pasteboardTimer != null)
            {
                pasteboardTimer.Dispose();
            }
        }

        private void ElapsedTimedEvent(object stateInfo)
        {
            this.InvokeOnMainThread(GetClipboard);
        }

        public void SaveContentToPasteboard(string strContent)
        {
            this.BeginInvokeOnMainThread(delegate ()
            {
                if (pasteboard != null && strContent.IsNotEmpty())
                {
                    pasteboard.DeclareTypes(new string [] { NSPasteboard.NSStringType.ToString() }, null);
                    pasteboard.SetStringForType(strContent, NSPasteboard.NSStringType);
                    // Taking the count after our own write keeps GetClipboard from sending this
                    // text straight back to the phone.
                    lastChangeCount = pasteboard.ChangeCount;
                }
            });
        }

        private void GetClipboard()
        {
            // ChangeCount rises with every pasteboard write, so a differing value means new
            // content since the last check.
            if (pasteboard != null && this.lastChangeCount != pasteboard.ChangeCount)
            {
                lastChangeCount = pasteboard.ChangeCount;
                string pstString = pasteboard.GetStringForType(NSPasteboard.NSStringType);
                Log.Verbose("pasteboardTimer CopyToClipboard {0} lastChanggeCount {1}", pstString, lastChangeCount);
                if (airSocket != null && pstString.IsNotEmpty())
                {
                    // Sending runs on a worker so network I/O does not block the main thread.
                    ThreadManager.Shares.Start("NSPasteboard", () =>
                    {
                        airSocket.SendClipboardToPhone(pstString);
                    });

                }
            }
        }
    }
}
