/*
 * Link modes; WAN is 0 and therefore the default value.
 */
namespace GarroVik;

public enum AirLinkMode
{
    WAN,
    LAN
}
