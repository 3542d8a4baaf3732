/*
 * Display modes as distinct bits 1, 2, 4 and 8, with None as 0.
 */
namespace GarroVik
{
    public enum AirDisplaySelecter
    {
        None = 0,
        CastPlay = 1,
        AirPlay = 2,
        UsbPlay = 4,
        ShareCast = 8
    }
}
