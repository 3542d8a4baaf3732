/*
 * Link reasons numbered implicitly from None=0 to WebsocketError=8.
 */
namespace GarroVik;

public enum AirLinkDeviceType
{
    None,
    Startup,
    Interface,
    WebsocketClosed,
    HeartbeatFailed,
    PhoneIPChanged,
    Manual,
    PSZero,
    WebsocketError
}
