/*
 * Keeps the display awake through an IOKit power-management assertion. DisableScreenSleep creates
 * an assertion named after the given reason and stores its ID, and EnableScreenSleep releases it.
 * The static _assertionID and _hasDisableSS fields carry that state between calls. An _assertionID
 * of -1 means no assertion is held, and both native calls report success as 0.
 */
using CoreFoundation;
using System;
using System.Runtime.InteropServices;

namespace GarroVik
{
    /// <summary>
    /// 系统类
    /// </summary>
    public class IOKit
    {
        private static int _assertionID = -1;
        private static bool _hasDisableSS = false;

        /// <summary>
        /// Returns whether it is disable screen sleep.
        /// </summary>
        /// <value><c>true</c> if this instance is disable screen sleep; otherwise, <c>false</c>.</value>
        public static bool IsDisableScreenSleep
        {
            get
            {
                return _hasDisableSS;
            }
        }

        /// <summary>
        /// Disables the screen sleep.
        /// </summary>
        /// <returns>The screen sleep.</returns>
        /// <param name="reason">Reason.</param>
        public static bool DisableScreenSleep(string reason = "Unkonwn reason")
        {
            if (_hasDisableSS)
            {
                return _hasDisableSS;
            }

            // Level 255 is the IOKit "on" assertion level, and the flag becomes true only when
            // creation returns 0.
            if (_assertionID == -1)
            {
                var reasonForActivity = new CFString("j!zoy");
                var assertionName = new CFString((string)reason);

                _hasDisableSS = IOPMAssertionCreateWithName(reasonForActivity.Handle, 255, assertionName.Handle, out _assertionID) == 0;
            }

            return _hasDisableSS;
        }

        /// <summary>
        /// Enables the screen sleep.
        /// </summary>
        /// <returns></returns>
        public static bool EnableScreenSleep()
        {
            int result = 0;

            // With no assertion held, result stays 0 and the call reports success. If a release
            // fails, the ID and flag are kept so a later call can try again.
            if (_assertionID != -1)
            {
                result = IOPMAssertionRelease(_assertionID);

                if (result == 0)
                {
                    _assertionID = -1;
                }
            }

            if (result == 0)
            {
                _hasDisableSS = false;
            }

            return result == 0;
        }

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        public static extern int IOPMAssertionCreateWithName(IntPtr assertionType, int assertionLevel, IntPtr assertionName, out Int32 assertionID);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        public static extern int IOPMAssertionRelease(int assertionID);
    }
}
