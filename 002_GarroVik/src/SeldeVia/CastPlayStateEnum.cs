namespace SeldeVia
{
    /// <summary>
    /// State of a cast (AirPlay service, USB or network device), from idle through playing to its
    /// end.
    /// </summary>
    public enum CastPlayStateEnum
    {
        Idle,
        Open,
        Connected,
        Casting,
        Playing,
        Mirroring,
        Stopped,
        Disconnected,
        UserDisconnected,
        Abnormal,
        Error
    }
}
