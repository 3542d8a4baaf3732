/*
 * Bit flags. All is Base | AirPlay | Control = 1 | 2 | 4 = 7, so it leaves out Bluetooth (8),
 * Formal (16) and Remote (32).
 */
namespace GarroVik
{
    public enum CastFeatureTypeEnum
    {
        None = 0,
        Base = 1,
        AirPlay = 1 << 1,
        Control = 1 << 2,
        AirPlayAndControl = AirPlay | Control,
        All = Base | AirPlayAndControl,
        Bluetooth = 1 << 3,
        Formal = 1 << 4,
        Remote = 1 << 5
    }
}
