/*
 * Corner bit flags: Top is 1 | 2 = 3 and Bottom is 4 | 8 = 12, and individual corners are tested
 * with a bitwise AND.
 */
namespace GarroVik
{
    public enum DrawCorner_Enum
    {
        None = 0,
        Top_Left = 1 << 0,
        Top_Right = 1 << 1,
        Bottom_Left = 1 << 2,
        Bottom_Right = 1 << 3,
        Top = Top_Left | Top_Right,
        Bottom = Bottom_Left | Bottom_Right
    } 
}
