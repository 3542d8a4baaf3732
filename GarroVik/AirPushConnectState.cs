/*
 * Push connection states numbered 0 to 3 in declaration order.
 */
namespace GarroVik
{
    public enum AirPushConnectState
    {
        NotConnected = 0,
        Connecting,
        ReConnecting,
        Connected,
    }
}
