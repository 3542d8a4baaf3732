/*
 * Holds per-task transfer options and the block array that BlkputClient.Start sizes and fills.
 * TryTimes defaults to 3.
 */
namespace GarroVik
{
    public class BlkputExtra
    {
        public System.Collections.Specialized.NameValueCollection CallbackParams;
        public string CustomMeta;
        public string MimeType;
        public int ChunkSize;
        public int TryTimes;

        public BlkputRet[] Blocks;

        public BlkputExtra(int tryTimes = 3)
        {
            this.TryTimes = tryTimes;
        }
    }
}
