namespace GarroVik
{
    /// <summary>
    /// Error code sent when a remote-support stream is closed; 0 means no error.
    /// </summary>
    public enum RemoteSupportStreamErrorCode
    {
        CancelByAdmin = 1
    }
}
