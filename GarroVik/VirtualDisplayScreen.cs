/*
 * Creates a virtual display through a native library and keeps it open on a worker thread until
 * CloseVirtualDisplay is called. Each CreateVirtualDisplay overload starts an unregistered
 * "VirtualDisplay" thread through ThreadManager.Shares.Start. That thread stores the native
 * pointer in vd_object, runs the caller's action and then blocks on _virtualEvent.
 * CloseVirtualDisplay sets the event and clears vd_object, which IsStarted and DisplayObject read.
 * All state is static, so only one display pointer is held at a time.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    public class VirtualDisplayScreen
    {
        /// <summary>
        /// Takes a string handle, width, height, a hiDPI flag and ppi; both callers treat a zero
        /// return as failure.
        /// </summary>
        [DllImport("../Resources/Frameworks/VirtualDisplay", EntryPoint = "createVirtualDisplay", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        private extern static IntPtr createVirtualDisplay(IntPtr p0, int p1, int p2, bool p3, int p4);

        private static IntPtr vd_object = IntPtr.Zero;
        private readonly static NSObject lookObject = new NSObject();
        private static ManualResetEvent _virtualEvent = null;
        private static VirtualDisplayScreenResolutionEnum _currentResolution = VirtualDisplayScreenResolutionEnum.None;
        public static VirtualDisplayScreenResolutionEnum CurrentResolution
        {
            get { return _currentResolution; }
            private set
            {
                _currentResolution = value;
            }
        }

        /// <summary>
        /// Width and height are truncated to int, so 1919.6 becomes 1919. The action runs on the
        /// worker thread only after a non-zero pointer comes back; on failure the thread logs and
        /// ends without waiting.
        /// </summary>
        public static void CreateVirtualDisplay(string name, CGSize size, bool hiDPI, int ppi, Action action)
        {
            ThreadManager.Shares.Start("VirtualDisplay", () =>
            {
                try
                {
                    var sName = new NSString(name);
                    vd_object = createVirtualDisplay(sName.Handle, (int)size.Width, (int)size.Height, hiDPI, ppi);
                    if (vd_object != IntPtr.Zero)
                    {
                        Log.Information("VirtualDisplay Start");
                        action?.Invoke();

                        // A reused event is Reset so a Set left over from an earlier
                        // CloseVirtualDisplay does not release this thread at once.
                        if (_virtualEvent == null)
                            _virtualEvent = new ManualResetEvent(false);
                        else
                            _virtualEvent.Reset();

                        _virtualEvent.WaitOne();
                    }
                    Log.Information("VirtualDisplay end");
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "VirtualDisplay");
                }
            }, null, System.Threading.ThreadPriority.Normal);
        }

        /// <summary>
        /// Default uses the main screen's frame size; None or any unlisted value yields
        /// CGSize.Empty, passed on as 0 by 0.
        /// </summary>
        private static CGSize getSizeByResolution(VirtualDisplayScreenResolutionEnum type)
        {
            var size = CGSize.Empty;
            switch (type)
            {
                case VirtualDisplayScreenResolutionEnum.Default:
                    size = AppKit.NSScreen.MainScreen.Frame.Size;
                    break;

                case VirtualDisplayScreenResolutionEnum.Size_1920x1080:
                    size = new CGSize(1920, 1080);
                    break;

                case VirtualDisplayScreenResolutionEnum.Size_1920x1200:
                    size = new CGSize(1920, 1200);
                    break;

                case VirtualDisplayScreenResolutionEnum.Size_2048x1080:
                    size = new CGSize(2048, 1080);
                    break;

                case VirtualDisplayScreenResolutionEnum.Size_2048x1536:
                    size = new CGSize(2048, 1536);
                    break;
            }
            return size;
        }

        /// <summary>
        /// The size is resolved on the calling thread before the worker starts, and
        /// CurrentResolution changes only after a successful native call.
        /// </summary>
        public static void CreateVirtualDisplay(string name, VirtualDisplayScreenResolutionEnum resolution, bool hiDPI, int ppi, Action action)
        {
            var size = getSizeByResolution(resolution);
            ThreadManager.Shares.Start("VirtualDisplay", () =>
            {
                try
                {
                    var sName = new NSString(name);
                    vd_object = createVirtualDisplay(sName.Handle, (int)size.Width, (int)size.Height, hiDPI, ppi);
                    if (vd_object != IntPtr.Zero)
                    {
                        Log.Information("VirtualDisplay Start");
                        CurrentResolution = resolution;
                        action?.Invoke();

                        if (_virtualEvent == null)
                            _virtualEvent = new ManualResetEvent(false);
                        else
                            _virtualEvent.Reset();

                        _virtualEvent.WaitOne();
                    }
                    sName.Dispose();
                    Log.Information("VirtualDisplay end");
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "VirtualDisplay");
                }
            }, null, System.Threading.ThreadPriority.Normal);
        }

        /// <summary>
        /// Each read copies the structure at vd_object into a new CGVirtualDisplay; null when no
        /// display is started.
        /// </summary>
        public static CGVirtualDisplay DisplayObject
        {
            get
            {
                if (vd_object != IntPtr.Zero)
                {
                    return (CGVirtualDisplay)Marshal.PtrToStructure(vd_object, typeof(CGVirtualDisplay));
                }
                return null;
            }
        }

        public static bool IsStarted
        {
            get { return vd_object != IntPtr.Zero; }
        }

        /// <summary>
        /// Setting the event lets the blocked worker log and exit; if the event was never created,
        /// only the pointer is cleared.
        /// </summary>
        public static void CloseVirtualDisplay()
        {
            _virtualEvent?.Set();
            vd_object = IntPtr.Zero;
        }
    }
}
