/*
 * IME UI states numbered Open=0 through Disconnected=3.
 */
namespace GarroVik;

public enum AirIMEUIState
{
    Open,
    Hide,
    Show,
    Disconnected
}
