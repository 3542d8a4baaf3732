/*
 * Result of sending a public key; it starts at 1, so the default 0 names no member.
 */
namespace GarroVik
{
    public enum AirSendPubKeyState
    {
        Success = 1,
        Failed = 2
    }
}
