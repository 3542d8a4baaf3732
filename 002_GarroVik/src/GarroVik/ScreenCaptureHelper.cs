/*
 * Takes a reduced-size snapshot of one display and looks up displays by their numeric ID,
 * combining AppKit's NSScreen list with CoreGraphics functions bound directly from the system
 * framework. The display ID is read from each screen's device description under the NSScreenNumber
 * key, so the same integer links an NSScreen to the CoreGraphics display calls. Failures are
 * logged and reported as null rather than thrown.
 */
using System;
using System.Runtime.InteropServices;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	public class ScreenCaptureHelper
	{
		[DllImport("/System/Library/Frameworks/ApplicationServices.framework/Versions/A/Frameworks/CoreGraphics.framework/CoreGraphics", CallingConvention = CallingConvention.Cdecl)]
		private extern static IntPtr CGDisplayCreateImage(int displayId);
		[DllImport("/System/Library/Frameworks/ApplicationServices.framework/Versions/A/Frameworks/CoreGraphics.framework/CoreGraphics", CallingConvention = CallingConvention.Cdecl)]
		private extern static void CGImageRelease(IntPtr ptr);
		[DllImport("/System/Library/Frameworks/ApplicationServices.framework/Versions/A/Frameworks/CoreGraphics.framework/CoreGraphics", CallingConvention = CallingConvention.Cdecl)]
		private extern static IntPtr CGWindowListCreateDescriptionFromArray(IntPtr ptr);
		[DllImport("/System/Library/Frameworks/ApplicationServices.framework/Versions/A/Frameworks/CoreGraphics.framework/CoreGraphics", CallingConvention = CallingConvention.Cdecl)]
		private extern static IntPtr CGDisplayIOServicePort(int display);
		[DllImport("/System/Library/Frameworks/ApplicationServices.framework/Versions/A/Frameworks/CoreGraphics.framework/CoreGraphics", CallingConvention = CallingConvention.Cdecl)]
		private extern static int CGDisplayCreateUUIDFromDisplayID(int display);

		/// <summary>
		/// Captures the screen 可选择屏幕
		/// </summary>
		/// <returns>The screen.</returns>
		/// <param name="ownerPid">Owner process identifier.</param>
		/// <param name="screenId">Screen identifier.</param>
		public static AppKit.NSImage CaptureScreen (nint ownerPid, int screenId)
		{
			AppKit.NSImage result = null;
			try
			{
				// An unknown screenId yields null before any native call is made.
				var nsScreen = GetScreen(screenId);
				if (nsScreen == null)
				{
					return null;
				}

				CGRect frame = nsScreen.Frame;
				// CGDisplayCreateImage follows the Core Foundation create rule, so the returned
				// reference is owned here. It is released with CGImageRelease below, after the
				// managed wrapper is disposed.
				var cgImageRef = CGDisplayCreateImage(((NSObject)nsScreen.DeviceDescription).ValueForKey(new NSString("NSScreenNumber")).ToString().ToInt32());
				if (cgImageRef != IntPtr.Zero)
				{
					var cgImage = new CoreGraphics.CGImage(cgImageRef);
					if (cgImage != null)
					{
						// The image is sized to a fifth of the screen frame, with the size passed
						// through ToInt: a 1440 by 900 frame gives a 288 by 180 NSImage.
						result = new AppKit.NSImage(cgImage, new CGSize(frame.Width * 0.2f, frame.Height * 0.2f).ToInt());
						cgImage.Dispose();
					}

					CGImageRelease(cgImageRef);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ScreenCaptureHelper.DisplayCapture");
			}

			return result;
		}

		/// <summary>
		/// 通过屏幕Id获取屏幕
		/// </summary>
		/// <returns>The screen.</returns>
		/// <param name="displayId">Display identifier.</param>
		public static AppKit.NSScreen GetScreen (int displayId)
		{
			try
			{
				foreach (AppKit.NSScreen screen in AppKit.NSScreen.Screens)
				{
					// Returns the first screen whose NSScreenNumber matches. If none matches, or
					// an exception occurs while reading descriptions, the result is null.
					if (((NSObject)screen.DeviceDescription).ValueForKey(new NSString("NSScreenNumber")).ToString().ToInt32() == displayId)
					{
						return screen;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ScreenCaptureHelper.GetScreen");
			}

			return null;
		}

		/// <summary>
		/// 虚拟屏幕
		/// </summary>
		/// <returns><c>true</c>, if virtual display is was ised, <c>false</c> otherwise.</returns>
		/// <param name="displayId">Display identifier.</param>
		public static bool IsVirtualDisplay (int displayId)
		{
			// A display with no IOKit service port is treated as virtual.
			return CGDisplayIOServicePort(displayId) == IntPtr.Zero;
		}

		public static string GetScreenName(int displayId)
		{ 
			IntPtr port = CGDisplayIOServicePort(displayId);
			Console.WriteLine("port:{0}", port);

			return "";
		}
	}
}
