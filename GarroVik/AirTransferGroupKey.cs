/*
 * Group keys from -1 to 8. Home is 0 here but 6 in AirTransferFrom, so casting between the two
 * enums changes meaning.
 */
#pragma warning disable 1591


namespace GarroVik
{
    public enum AirTransferGroupKey
    {
        Unknow = -1,
        Home = 0,
        Nearby = 1,
        Friend = 2,
        DevicesGroup = 3,
        Devices = 4,
        NearestGroup = 5,
        Nearest = 6,
        NonRoot = 7,
        RemoteSupport = 8,
    }

}
