/*
 * Dock positions; Left has no initializer, so it takes 3 after Bottom = 2.
 */
#pragma warning disable 1591
namespace GarroVik
{
    public enum DockModeEnum
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Left
    }
}
