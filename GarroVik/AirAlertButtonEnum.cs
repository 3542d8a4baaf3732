/*
 * Alert button codes from 1000; Other takes the next value, 1002.
 */
namespace GarroVik;

public enum AirAlertButtonEnum
{
    Default = 1000,
    Alternate = 1001,
    Other
}
