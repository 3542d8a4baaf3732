/*
 * Notification kinds with fixed values from Unknow = 0 through SystemNotify = 8 and no gaps.
 */
#pragma warning disable 1591
namespace GarroVik
{
    public enum AirNotifyType
    {
        Unknow = 0,
        Phone = 1,
        Server = 2,
        Transfer = 3,
        FriendAdd = 4,
        FriendResult = 5,
        Custom = 6,
        Alert = 7,
        SystemNotify = 8
    }
}
