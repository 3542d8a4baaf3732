/*
 * Codes for where a payment starts. OpenUsbAndroid and OpenUsbIOS alias 931 and 933, and the two
 * trailing implicit members become 934 and 935.
 */
namespace GarroVik
{
    /// <summary>
    /// 支付来源
    /// </summary>
    public enum  AirPayFromType
    {
        GoVip = 915,
        RemoteUpgrade = 916,
        UpgradeControlForAndroid = 925,
        UpgradeAirPlay = 926,
        UpgradeControlForiOS = 928,
        Applytrial = 929,
        CastUsbPlayForAndroid = 931,
        CastUsbPlayForiOS = 933,
        OpenUsbAndroid = CastUsbPlayForAndroid,
        OpenUsbIOS = CastUsbPlayForiOS,
        ApplyTrialForControlLogin,
        ApplyTrialForControlNotLogin
    }
}
