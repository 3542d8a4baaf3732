/*
 * Internal outcomes using the same numbers as GetCalllogResultEnum for matching names, -1 to 11
 * with 10 unassigned, but without ConvertFail.
 */
#pragma warning disable 1591
namespace GarroVik
{
    internal enum GetDataFromPhoneResultEnum
    {
        Unknow = -1,
        Ok = 0,
        LinkDeviceFail = 1,
        DataFlowInsufficient = 2,
        Offline = 3,
        Timeout = 4,
        TokenError = 5,
        PingError = 6,
        NoPermission = 7,
        NotRemoteAccess = 8,
        DataIsEmpty = 9,
        NetWorkDisconnection = 11 
    }
}
