/*
 * File view modes numbered 0 to 2; ListView is the default value.
 */
namespace GarroVik
{
    public enum FileShowModeEnum
    {
        ListView,

        ColumnView,

        IconView,
    }
}
