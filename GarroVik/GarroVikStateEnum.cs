/*
 * Overall state values from None=0 to Terminate=3.
 */
namespace GarroVik;

public enum GarroVikStateEnum
{
    None,
    Connected,
    Knockout,
    Terminate
}
