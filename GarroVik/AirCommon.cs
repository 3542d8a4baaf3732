/*
 * Provides app-wide helpers: key values taken from SeldeVia.Common, a numeric id generator,
 * feature flags driven by marker files, and a sound player. The flags check the file system on
 * every read, so adding or removing a marker file changes behaviour without a restart. Any I/O
 * error reads as false. IsDevelop being true also forces IsVerboseLog on.
 */
using AppKit;
using AVFoundation;
using Foundation;
using Serilog;
using System;
using System.IO;

namespace GarroVik
{
    public static class AirCommon
    {

        public static byte[] Get_New_Key => SeldeVia.Common.Get_Persion_Key;

        public static string RgbKeyString => SeldeVia.Common.RgbKeyString;

        /// <summary>
        /// Recomputed on each access as the UTF-8 bytes of RgbKeyString.
        /// </summary>
        public static byte[] RgbKey => System.Text.Encoding.UTF8.GetBytes(RgbKeyString);

        public static string CreatePid()
        {
            // The first 8 hex digits of a GUID are parsed as base 16, giving a value from 0 to
            // 4294967295 that is returned in decimal; for example "0000002a" gives "42".
            return Convert.ToInt64(Guid.NewGuid().ToString("N").Substring(0, 8), 16).ToString();
        }

        public static bool IsVerboseLog
        {
            get
            {
                // Development mode overrides the marker file, so the setter cannot turn verbose
                // logging off while it is active.
                if (IsDevelop) return true;
                var result = false;
                try
                {
                    result = System.IO.File.Exists(System.IO.Path.Combine(SeldeVia.Folder.DocumentFolder, "verbose.dll"));
                }
                catch { }
                return result;
            }
            set
            {
                try
                {
                    string logFile = Path.Combine(SeldeVia.Folder.DocumentFolder, "verbose.dll");
                    // An empty file is enough because only its existence is checked, and Close
                    // releases the handle at once. Errors are swallowed, so a failed toggle is
                    // silent.
                    if (value)
                    {
                        if (!System.IO.File.Exists(logFile))
                            System.IO.File.Create(logFile).Close();
                    }
                    else if (System.IO.File.Exists(logFile))
                        System.IO.File.Delete(logFile);
                }
                catch { }
            }
        }

        public static bool IsDevelop
        {
            get
            {
                var result = false;
                try
                {
                    result = System.IO.File.Exists(ResourcesHelper.GetFile("Script", "develop.dll"));
                }
                catch { }
                return result;
            }
        }
        public static bool IsAutoChannel
        {
            get
            {
                var result = false;
                try
                {
                    result = System.IO.File.Exists(ResourcesHelper.GetFile(SeldeVia.Folder.DocumentFolder, "autochannel.dll"));
                }
                catch{ }
                return result;
            }
        }

        private static AVAudioPlayer currentPlayer;

        public static void PlaySound(string soundFile,EventHandler<AVStatusEventArgs> finishedPlaying = null) 
        {
            try
            {
                // The player is kept in a static field so playback outlives this block; the
                // finished handler is never attached.
                using (NSAutoreleasePool pool = new NSAutoreleasePool())
                {
                    var Nssound = AVAudioPlayer.FromUrl(NSUrl.FromFilename(soundFile));
                    currentPlayer = Nssound;
                    Nssound.Volume = 1f;
                    Nssound.Play();
                }
            }
            catch(Exception e) 
            {
                // Failures such as a missing or unreadable sound file are logged as warnings and
                // never reach the caller.
                Log.Warning(e,"Common.PlaySound");
            }
        }
    }
}
