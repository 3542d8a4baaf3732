/*
 * Device operation codes with gaps in the sequence: 1, 2, 3, 5 and 8.
 */
namespace GarroVik;

public enum AirDeviceOpStatEnum
{
    AirMirror = 1,
    SMS = 2,
    Mail = 3,
    SoftUpdate = 5,
    AirIME = 8
}
