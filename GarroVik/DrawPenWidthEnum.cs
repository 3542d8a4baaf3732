/*
 * Values double from Mini = 2 to Regular = 8, so a cast gives 2, 4 or 8.
 */
namespace GarroVik
{
    public enum DrawPenWidthEnum
    {
        Mini = 2,
        Small = 4,
        Regular = 8,
    }
}
