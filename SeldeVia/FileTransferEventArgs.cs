using System;

namespace SeldeVia
{
    public delegate void DataTransferEventHandler(DataTransferEventArgs e);

    /// <summary>
    /// Progress of one file copied to or from the device; the handler may set Cancel.
    /// </summary>
    public class DataTransferEventArgs : System.EventArgs
    {
        public DataTransferEventArgs(string fileOnPhone, string fileOnPC)
        {
            FileOnPhone = fileOnPhone;
            FileOnPC = fileOnPC;
            Success = true;
        }

        public string FileOnPhone { get; }

        public string FileOnPC { get; }

        public long FileSize { get; set; }

        public long TransSize { get; set; }

        public long LastTransSize { get; set; }

        public int Speed { get; set; }

        public bool Cancel { get; set; }

        public bool Success { get; set; }

        public ErrorType ErrorType { get; set; }

        public string LastErrMsg { get; set; }
    }

    /// <summary>
    /// One item about to be deleted; the handler may set Cancel to stop the deletion.
    /// </summary>
    public class FileDeleteEventArgs : System.EventArgs
    {
        public FileDeleteEventArgs(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; set; }

        public bool IsDirectory { get; set; }

        public bool Cancel { get; set; }
    }
}
