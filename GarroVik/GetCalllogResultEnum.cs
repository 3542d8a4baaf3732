/*
 * Internal call-log fetch outcomes: Unknow = -1, Ok = 0, failures from 1 to 11 with 10 unassigned,
 * and ConvertFail set apart at 200.
 */
#pragma warning disable 1591

namespace GarroVik
{
    internal enum GetCalllogResultEnum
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
        NoRemoteAccess = 8,
        DataIsEmpty = 9,
        NetWorkDisconnection=11,

        ConvertFail = 200
    }
}
