/*
 * Takes a snapshot of one display and returns it as a reduced NSImage. ScreenCapture finds the
 * NSScreen for the id, passes its NSScreenNumber to the native CGDisplayCreateImage, and builds an
 * NSImage from the result at a fifth of the screen frame size. It then releases the native
 * reference. A missing screen, a zero handle or any exception yields null, and exceptions are
 * logged.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Runtime.InteropServices;
using CoreFoundation;

namespace GarroVik
{
    public class ScreenCaptureHelper
    {
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/Versions/A/Frameworks/CoreGraphics.framework/CoreGraphics", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CGDisplayCreateImage(int displayID);

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/Versions/A/Frameworks/CoreGraphics.framework/CoreGraphics", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CGImageRelease(IntPtr imageRef);

        public static NSImage ScreenCapture(nint ownerPid, int screenId)
        {
            NSImage nsImage = null;
            try
            {
                NSScreen screen = screenId.GetScreen();
                if (screen == null)
                    return null;
                CGRect frame = screen.Frame;
                // NSScreenNumber holds the Core Graphics display id; it is converted through its
                // string form to the int the import expects.
                IntPtr imageHandle = ScreenCaptureHelper.CGDisplayCreateImage(screen.DeviceDescription[(NSObject)new NSString("NSScreenNumber")].ToString().ToInt32());
                if (imageHandle != IntPtr.Zero)
                {
                    CGImage image = new CGImage(imageHandle);
                    if (image != null)
                    {
                        // A 1440×900 screen frame gives a 288×180 image; the reference from the
                        // create call is released separately below.
                        nsImage = new NSImage(image, LocalizationExtensions.ToInt(new CGSize(frame.Width * 0.2f, frame.Height * 0.2f)));
                        image.Dispose();
                    }
                    ScreenCaptureHelper.CGImageRelease(imageHandle);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ScreenCapture");
            }
            return nsImage;
        }
    }
}
