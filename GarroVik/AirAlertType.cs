/*
 * Alert kinds; the single member BatchTaskFromNearby is 0, the default value.
 */
namespace GarroVik;

public enum AirAlertType
{
    BatchTaskFromNearby
}
