/*
 * Describes one block's place in the file, with Index, Offset and Length set by
 * BlkputClient.Start, plus status and checksum fields left unset here.
 */
using System;

namespace GarroVik
{
    public class BlkputRet
    {
        public long Offset { get; set; }
        public long Length { get; set; }
        public bool IsSent { get; set; }
        public int Index { get; set; }
        public bool OK { get; set; }

        public string Ctx { get; set; }
        public string CheckSum { get; set; }
        public uint Crc32 { get; set; }
        public string ETag { get; set; }
    }
}
