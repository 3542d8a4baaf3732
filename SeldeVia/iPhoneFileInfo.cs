using System;

namespace SeldeVia
{
    /// <summary>
    /// What AFC reports about one path: the key/value text collected by iPhoneDevice.IsDirectory,
    /// one "key=value" (or "key:value") entry per line.
    /// </summary>
    public class iPhoneFileInfo
    {
        private const string LinkTargetKey = "st_linktarget";

        public iPhoneFileInfo(string infoText, bool isDirectory, int timeZoneOffset, string path)
        {
            LinkTarget = string.Empty;
            foreach (string line in (infoText ?? string.Empty).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = line.IndexOfAny(new char[] { '=', ':' });
                if (separator > 0 && line.Substring(0, separator).Trim() == LinkTargetKey)
                {
                    LinkTarget = line.Substring(separator + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Where a symbolic link points; empty for anything that is not a link.
        /// </summary>
        public string LinkTarget { get; private set; }
    }
}
