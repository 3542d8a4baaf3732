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
        Living,
        Screen,
        ShareDesktop,
        Sharing,
        ClassroomSharing,
        EquipmentMonitoring,
        MobileDevicesCast,
        // A phone over USB under the other names the app sets it by.
        ws = UsbPlay,
        Usb = UsbPlay,
        UsbCast = UsbPlay,
        iOSUsb = UsbPlay
    }
}
