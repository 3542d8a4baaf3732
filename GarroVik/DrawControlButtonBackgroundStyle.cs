/*
 * Two background styles with implicit values: ThreePart = 0 and NinePart = 1.
 */
namespace GarroVik
{
    public enum DrawControlButtonBackgroundStyle
    {
        ThreePart,NinePart
    }
}
