/*
 * Transfer origins with explicit values from -1 to 8; Account has no initializer, so it becomes 9.
 */
#pragma warning disable 1591


namespace GarroVik
{
    public enum AirTransferFrom
    {
        Unknow = -1,
        Transfer = 0,
        Nearby = 1,
        Friend = 2,
        Notification = 3,
        Email = 4,
        LogFile = 5,
        Home = 6,
        NonRoot = 7,
        RemoteSupport = 8,
        Account,
    }

}
