/*
 * Static helpers for AppKit views, size scaling and clipboard hand-off. GetLocationInScreen adds
 * the frame origin of each ancestor view to a point. GetCurrentScreen finds the screen whose
 * visible frame holds a point, or the mouse position, and falls back to the main screen;
 * ShowOnScreenCenter uses it to center a view. GetFitSize shrinks a size to a bound while keeping
 * its aspect ratio. SetClipboardData starts a background STA thread running OnSetClipboardData,
 * which launches a helper executable with a CLIPBOARD argument; exceptions in either are logged
 * rather than thrown.
 */
using System;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Timers;
using System.Threading;


using quameVik.CoreFoundation;
using quameVik.CoreModule;
using quameVik.CoreType;
using AppKit;
using CoreGraphics;

namespace quameVik.CoreModule
{
    public class MyForm
    {
        /// <summary>
        /// Climbs the Superview chain and adds each ancestor's frame origin; ctl's own frame is not
        /// added, because the loop moves up before adding. Example: pos (5,5), parent at (10,20),
        /// grandparent at (100,0) gives (115,25). The result is also written to the console on
        /// every call.
        /// </summary>
        public static CGPoint GetLocationInScreen(NSView ctl, CGPoint pos)
        {
            CGPoint point = pos;


            NSView superview = ctl;
            while (true)
            {
                superview = superview.Superview;

                if (superview == null)
                {
                    break;
                }

                point = new CGPoint(point.X + superview.Frame.X, point.Y + superview.Frame.Y);

            }

            Console.WriteLine(point.ToString());
            return point;
        }


        public static NSScreen GetCurrentScreen()
        {
            // Passing CGPoint.Empty makes the lookup use the current mouse location.
            return GetCurrentScreen(CGPoint.Empty);
        }

        public static NSScreen GetCurrentScreen(CGPoint pos)
        {


            // Fallback used when no screen's visible frame contains the point.
            NSScreen fitScreen = NSScreen.MainScreen;

            // CGPoint.Empty is (0,0), so an explicit origin point is also replaced by the current
            // mouse location.
            if (pos.IsEmpty)
            {
                pos = NSEvent.CurrentMouseLocation;
            }
            foreach (NSScreen var in NSScreen.Screens)
            {


                // The first match in NSScreen.Screens order wins. VisibleFrame leaves out the menu
                // bar and Dock, so a point there ends on the main-screen fallback.
                if (var.VisibleFrame.Contains(pos))
                {
                    fitScreen = var;
                    break;
                }

            }

            return fitScreen;

        }

        public static void ShowOnScreenCenter(NSView frm)
        {

            // The screen is chosen from the view's own origin, so an origin of (0,0) picks the
            // screen under the mouse. Example: visible frame x 0, y 23, 1440 by 877, with a 400 by
            // 300 view, gives origin (520, 311.5).
            CGRect mrect = GetCurrentScreen(frm.Frame.Location).VisibleFrame;
            frm.SetFrameOrigin(new CGPoint(mrect.X + (mrect.Width - frm.Frame.Width) / 2, (mrect.Y + (mrect.Height - frm.Frame.Height) / 2)));
        }

        /// <summary>
        /// Returns srcSize unchanged when it fits in both dimensions. Otherwise it compares aspect
        /// ratios: a source wider than the target is pinned to the target width, else to the target
        /// height. Example: 1920x1080 into 800x600 has ratio 1.78 &gt; 1.33, so the result is 800
        /// wide and 0.5625*800 = 450 high. Convert.ToInt32 rounds each result to the nearest whole
        /// number.
        /// </summary>
        public static CGSize GetFitSize(CGSize srcSize, CGSize desSize)
        {
            CGSize fitSize = srcSize;

            if (srcSize.Width > desSize.Width || srcSize.Height > desSize.Height)
            {
                int width = Convert.ToInt32(srcSize.Width), height = Convert.ToInt32(srcSize.Height);
                if ((srcSize.Width / Convert.ToDouble(srcSize.Height)) > (desSize.Width / Convert.ToDouble(desSize.Height)))
                {
                    width = Convert.ToInt32(desSize.Width);
                    height = Convert.ToInt32((srcSize.Height / Convert.ToDouble(srcSize.Width)) * width);
                }
                else
                {
                    height = Convert.ToInt32(desSize.Height);
                    width = Convert.ToInt32((srcSize.Width / Convert.ToDouble(srcSize.Height)) * height);
                }
                fitSize = new CGSize(width, height);
            }

            return fitSize;
        }

        /// <summary>
        /// A null value returns at once. The work runs on a background thread, so this returns
        /// before the helper process is launched, and the thread does not keep the application
        /// alive.
        /// </summary>
        public static void SetClipboardData(object objValue, string exePath = "Helper.exe")
        {
            try
            {
                if (objValue == null)
                {
                    return;
                }


                Thread th = new Thread(OnSetClipboardData)
                {
                    IsBackground = true
                };
                // Apartment state must be set before Start; setting it afterwards throws.
                th.SetApartmentState(ApartmentState.STA);
                // Path and value travel as an object[]. OnSetClipboardData casts the value to
                // string, so a non-string value fails there and is only logged.
                th.Start(new object[] { exePath, objValue });
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "SetClipboardData");
            }
        }

        [STAThread]
        public static void OnSetClipboardData(object state)
        {
            try
            {
                var args = (object[])state;
                // Guards against state that is not the expected pair; a state that is not an
                // object[] throws on the cast above and is logged.
                if (args == null || args.Length < 2)
                {
                    return;
                }
                // Passes "CLIPBOARD" followed by the text as the helper's arguments.
                Common.ProcessStart((string)args[0], new string[] { "CLIPBOARD", (string)args[1] });
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "OnSetClipboardData");
            }
        }

    }

}
