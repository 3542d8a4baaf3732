/*
 * All = 1 | 2 | 4 | 8 = 15; test each edge with a bitwise AND.
 */
namespace GarroVik
{
    //绘制线框动画的四边类型
    public enum DrawLineBorder_Enum
    {
        None = 0,
        Top = 1 << 0,
        Left = 1 << 1,
        Right = 1 << 2,
        Bottom = 1 << 3,
        All = Top | Left | Right | Bottom,
    }
}
