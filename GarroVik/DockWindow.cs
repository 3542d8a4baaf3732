/*
 * Loads the macOS TCC private framework at run time with dlopen and dlsym to check and request
 * privacy permissions for screen capture, microphone and camera, and declares a DockWindow window
 * type registered with the Objective-C runtime. CheckAccess and AccessRequest share one library
 * handle, which each loads lazily. Each resolves and caches its own function pointer, turns the
 * service name into a CFString and calls through a marshaled delegate. AccessRequest hands TCC an
 * Objective-C block whose invoke function, TCCAccessRequestBlock.Invoke, reads the caller's
 * Action<bool> back out of the block and calls it.
 */
using System;
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
    public static class TCC
    {
        // Services
        public const string ScreenCaptureService = "kTCCServiceScreenCapture";
        public const string MicrophoneService = "kTCCServiceMicrophone";
        public const string CameraService = "kTCCServiceCamera";
        // Lib path
        private const string PathTCC = "/System/Library/PrivateFrameworks/TCC.framework/TCC";
        // Handles
        private static IntPtr hTCC;
        private static IntPtr hTCCAccessRequest;
        private static IntPtr hTCCAccessPreflight;


        /// <summary>
        /// Builds a CFString from the C# string, which is marshaled as a C string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "__CFStringMakeConstantString", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern IntPtr CFStringMakeConstantString(string strName);

        public static IntPtr LoadLibrary(string lpFileName)
        {
            // Mode 0 is passed as is; dlopen yields IntPtr.Zero on failure, which the callers
            // test.
            return ObjCRuntime.Dlfcn.dlopen(lpFileName, 0);
        }

        public static IntPtr GetFuncAddress(IntPtr hModule, string funcName)
        {
            return ObjCRuntime.Dlfcn.dlsym(hModule, funcName);
        }

        public static void CloseLibrary(IntPtr handle)
        {
            ObjCRuntime.Dlfcn.dlclose(handle);
        }

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        private delegate int TCCAccessPreflightDelegate(IntPtr service, IntPtr options);

        /// <summary>
        /// Meanings of CheckAccess's raw int as declared here: 0 granted, 1 denied, 2 unknown.
        /// </summary>
        public enum TCCAccessPreflightResult
        {
            kTCCAccessPreflightGranted = 0,
            kTCCAccessPreflightDenied = 1,
            kTCCAccessPreflightUnknown = 2
        }

        public static int CheckAccess(string service)
        {
            // Stays 0 and is returned as is when the library, the symbol or the delegate can't be
            // obtained.
            int retValue = 0;
            if (hTCC == IntPtr.Zero)
            {
                hTCC = LoadLibrary(PathTCC);
                if (hTCC == IntPtr.Zero)
                {
                    return retValue;
                }
            }
            if (hTCCAccessPreflight == IntPtr.Zero)
            {
                // The lookup runs only until it succeeds; the next check covers a symbol that
                // dlsym couldn't find.
                hTCCAccessPreflight = GetFuncAddress(hTCC, "TCCAccessPreflight");
            }
            if (hTCCAccessPreflight == IntPtr.Zero)
            {
                return retValue;
            }
            IntPtr cfservice = CFStringMakeConstantString(service);
            TCCAccessPreflightDelegate invokeFunc = (TCCAccessPreflightDelegate)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(hTCCAccessPreflight, typeof(TCCAccessPreflightDelegate));
            if (invokeFunc == null)
            {
                return retValue;
            }
            // No options are passed; the return value is the preflight result.
            retValue = invokeFunc(cfservice, IntPtr.Zero);
            CloseLibrary(hTCC);
            Log.Debug("CheckAccess->{1}={0}", retValue, service);
            return retValue;
        }


        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        private delegate int TCCAccessRequestDelegate(IntPtr service, IntPtr options, IntPtr callback);
        /// <param name="callback">true=>ok;false=>no</param>
        public static void AccessRequest(Action<bool> callback, string service)
        {
            if (hTCC == IntPtr.Zero)
            {
                hTCC = LoadLibrary(PathTCC);
                if (hTCC == IntPtr.Zero)
                {
                    return;
                }
            }
            if (hTCCAccessRequest == IntPtr.Zero)
            {
                hTCCAccessRequest = GetFuncAddress(hTCC, "TCCAccessRequest");
            }
            if (hTCCAccessRequest == IntPtr.Zero)
            {
                return;
            }
            TCCAccessRequestDelegate invokeFunc = (TCCAccessRequestDelegate)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(hTCCAccessRequest, typeof(TCCAccessRequestDelegate));
            if (invokeFunc == null)
            {
                return;
            }
            unsafe
            {
                // SetupBlock stores Handler as the block's invoke function and callback as its
                // Target, which Invoke reads back.
                BlockLiteral callbackBlock = new BlockLiteral();
                BlockLiteral* blockPointer = &callbackBlock;
                callbackBlock.SetupBlock(TCCAccessRequestBlock.Handler, callback);
                IntPtr cfservice = CFStringMakeConstantString(service);
                // ret is only logged; the grant decision comes through the block.
                int ret = invokeFunc(cfservice, IntPtr.Zero, (IntPtr)blockPointer);
                Log.Debug("AccessRequest->{1}={0}", ret, service);
            }
            CloseLibrary(hTCC);
        }

        internal static class TCCAccessRequestBlock
        {
            /// <summary>
            /// A static field keeps the delegate referenced, so the function pointer placed in
            /// blocks stays valid.
            /// </summary>
            static internal readonly TCCAccessRequestBlockProxy Handler = Invoke;

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void TCCAccessRequestBlockProxy(IntPtr block, bool granted);
            [ObjCRuntime.MonoPInvokeCallback(typeof(TCCAccessRequestBlockProxy))]
            static unsafe private void Invoke(IntPtr block, bool granted)
            {
                // Casts the raw block pointer back to BlockLiteral to reach Target; a target that
                // isn't Action<bool> is ignored.
                var descriptor = (BlockLiteral*)block;
                var del = (descriptor->Target as Action<bool>);
                if (del != null)
                {
                    del(granted);
                }
            }
        }
    }

    /// <summary>
    /// Registered under the name DockWindow so Objective-C and nibs can create it; the IntPtr
    /// constructor wraps an existing native object and initWithCoder serves nib loading.
    /// </summary>
    [Register("DockWindow")]
    public class DockWindow : tbNSWindow
    {
        public DockWindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public DockWindow(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            // Adds nothing beyond the base class's nib setup.
            base.AwakeFromNib();
        }
    }
}
