namespace SeldeVia
{
    /// <summary>
    /// Add and Removed are the names the app reads for a connect and a disconnect.
    /// </summary>
    public enum DeviceAction
    {
        kConnected,
        kDisConnected,
        kConnectFailed,
        Add = kConnected,
        Removed = kDisConnected
    }

    /// <summary>
    /// Values as AMDeviceGetInterfaceType reports them.
    /// </summary>
    public enum ConnectMode
    {
        USB = 1,
        WIFI = 2
    }

    /// <summary>
    /// The member names are the lockdown keys themselves: GetDeviceValue passes key.ToString().
    /// </summary>
    public enum DeviceInfoKey
    {
        DeviceName,
        ProductType,
        ProductVersion,
        TimeZoneOffsetFromUTC
    }

    /// <summary>
    /// The message field of a device notification. 3 (unsubscribed) has no member and takes the
    /// manager's default branch.
    /// </summary>
    public enum ConnectNotificationMessage : uint
    {
        Connected = 1,
        Disconnected = 2,
        TrustSuccess = 4
    }

    public enum ApplicationType
    {
    }
}
