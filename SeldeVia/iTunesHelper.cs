using System.IO;

namespace SeldeVia
{
    /// <summary>
    /// Where the host's Apple mobile-device support lives.
    /// </summary>
    public static class iTunesHelper
    {
        /// <summary>
        /// The folder of the MobileDevice framework; device listening starts only when it exists.
        /// </summary>
        public static string AppleMobileDeviceSupport
        {
            get
            {
                return Path.GetDirectoryName(MobileDevice.DllPath);
            }
        }
    }
}
