/*
 * Keeps the display awake through an IOKit power assertion, using process-wide static state.
 * DisableScreenSleep creates one NoDisplaySleepAssertion named with the given reason and remembers
 * its ID, and EnableScreenSleep releases it. Repeated disable calls while it is active return true
 * without creating another assertion, so one enable undoes any number of disables.
 */
using System;
using System.Runtime.InteropServices;
using CoreFoundation;
using CoreGraphics;

namespace GarroVik
{
    //查看电源管理的两种方式
    //https://developer.apple.com/library/archive/documentation/Performance/Conceptual/power_efficiency_guidelines_osx/PrioritizeWorkAtTheTaskLevel.html
    //https://developer.apple.com/library/archive/qa/qa1340/_index.html
    //https://developer.apple.com/library/archive/documentation/CoreFoundation/Conceptual/CFDesignConcepts/CFDesignConcepts.html#//apple_ref/doc/uid/10000122i-CH16-120465-BAJEAIEE

    /// <summary>
    /// There are plans to update IOKit binding to the latest version.
    /// https://github.com/xamarin/xamarin-macios/blob/master/src/IOKit/IOKit.cs
    /// If that update made there are too apis below should replace
    /// IOPMAssertionCreateWithName	
    /// IOPMAssertionRelease	
    /// </summary>
    public class IOKit
    {
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        public static extern int IOPMAssertionCreateWithName(IntPtr assertionType, int assertionLevel, IntPtr assertionName, out int assertionID);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        public static extern int IOPMAssertionRelease(int assertionID);

        /// <summary>
        /// -1 means no assertion is held; a successful release sets it back to -1.
        /// </summary>
        private static int _assertionID = -1;
        static bool _IsDisableScreenSleep = false;

        public static bool IsDisableScreenSleep
        {
            get { return _IsDisableScreenSleep; }
        }


        public static bool DisableScreenSleep(string reason = "Unkonwn reason")
        {

            if (_IsDisableScreenSleep) { return _IsDisableScreenSleep; }

            if (_assertionID == -1)
            {
                var assertionType = new CFString("NoDisplaySleepAssertion");
                var assertionName = new CFString(reason);
                // A return of 0 is success, and only then is the flag set; the reason string
                // becomes the assertion's name.
                _IsDisableScreenSleep = IOPMAssertionCreateWithName(assertionType.Handle, 0xFF, assertionName.Handle, out _assertionID) == 0;
            }

            return _IsDisableScreenSleep;
        }

        public static bool EnableScreenSleep()
        {
            var status = 0;
            // With no assertion held, status stays 0, so the call reports success and just clears
            // the flag. A failed release keeps both the ID and the flag, so a later call can try
            // again.
            if (_assertionID != -1)
            {
                status = IOPMAssertionRelease(_assertionID);
                if (status == 0)
                {
                    _assertionID = -1;
                }

            }

            if (status == 0)
            {
                _IsDisableScreenSleep = false;
            }
            return status == 0;

        }


    }
}
