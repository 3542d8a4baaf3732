/*
 * Push message stages numbered from 1, so the default value 0 names no member.
 */
namespace GarroVik
{
    public enum AirPushState
    {
        PreSend = 1,
        SendSuccess = 2,
        SendFailed = 3,
        RecvSuceess = 4,
        DecryptSuccess = 5,
        DecryptFail = 6
    }
}
