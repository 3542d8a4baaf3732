/*
 * ICE connection states numbered 0 to 8 in declaration order; kIceConnectionMax is 7 and
 * kIceConnectionNone is 8, after it.
 */
#pragma warning disable 1591


namespace GarroVik
{
    public enum IceConnectionState
    {
        kIceConnectionNew,
        kIceConnectionChecking,
        kIceConnectionConnected,
        kIceConnectionCompleted,
        kIceConnectionFailed,
        kIceConnectionDisconnected,
        kIceConnectionClosed,
        kIceConnectionMax,
        kIceConnectionNone,
    };
}
