namespace SeldeVia
{
    /// <summary>
    /// Device folders as seen through the default AFC handle of one device.
    /// </summary>
    public class iPhonePath
    {
        /// <summary>
        /// The jailbreak AFC service sees the whole file system, so the media folder lies under
        /// this prefix there; the standard service is rooted at the media folder itself.
        /// </summary>
        private const string MediaFolderOnRoot = "/private/var/mobile/Media";

        public iPhonePath(iPhoneDevice device, int versionNumber, bool jailbroken, bool isiPad)
        {
            GarbageCleanFolder = jailbroken ? MediaFolderOnRoot : string.Empty;
        }

        /// <summary>
        /// The media folder, where a large temporary file is written to make the device free its
        /// caches.
        /// </summary>
        public string GarbageCleanFolder { get; private set; }
    }
}
