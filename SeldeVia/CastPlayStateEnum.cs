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
        Stopped,
        UserDisconnected,
        Abnormal,
        Error,
        // The same states under the other names the app reads them by: a receiver or session that is up, and one that
        // has ended.
        Casting = Connected,
        Mirroring = Connected,
        Playing = Connected,
        Disconnected = Open
    }
}
