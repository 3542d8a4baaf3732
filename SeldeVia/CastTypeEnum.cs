namespace SeldeVia
{
    /// <summary>
    /// How a device reached this Mac. The number is sent as connect_type in the statistics.
    /// </summary>
    public enum CastTypeEnum
    {
        Unknown,
        CastPlay,
        AirPlay,
        UsbPlay,
        ShareCast,
        LiveCast,
        CAST_TYPE_NORMAL_LAN,
        Air,
        AirPlayStreaming,
        Live,
        Screen,
        Sharing,
        ClassroomSharing,
        EquipmentMonitoring,
        MobileDevicesCast,
        // The same types under the other names the app sets them by.
        ShareDesktop = ShareCast,
        Living = LiveCast,
        ws = UsbPlay,
        Usb = UsbPlay,
        UsbCast = UsbPlay,
        iOSUsb = UsbPlay
    }
}
