/*
 * Arrow edge values: None = 0, then Bottom, Top, Left and Right as 1 to 4.
 */
namespace GarroVik
{
    public enum DrawArrowEdgeenum
    {
        None,
        Bottom,
        Top,
        Left,
        Right
    }
}
