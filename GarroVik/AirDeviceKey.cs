/*
 * Constant string keys: seven use an "fc." prefix and four are wrapped in # marks, so the two
 * forms never collide.
 */
namespace GarroVik;

public static class AirDeviceKey
{
    public const string HomeKey = "fc.home";

    public const string NearbyKey = "fc.nearby";

    public const string FriendKey = "fc.friend";

    public const string NearestKey = "fc.nearest";

    public const string EmailKey = "fc.email";

    public const string SysNotificationKey = "fc.notify";

    public const string NoDeviceKey = "#devices_none#";

    public const string NoNearbyKey = "#nearbys_none#";

    public const string BindDeviceKey = "#bind.device#";

    public const string DeviceGroupKey = "#devices_group#";

    public const string LoginKey = "fc.login";
}
