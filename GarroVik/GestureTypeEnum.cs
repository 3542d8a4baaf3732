/*
 * Gesture codes 1 to 6, then DeblockingScreen = 9; 0, 7 and 8 name no gesture.
 */
namespace GarroVik
{
    public enum GestureTypeEnum : int
    {
        Click = 1,
        LongClick = 2,
        LeftScroll = 3,
        RightScroll = 4,
        UpScroll = 5,
        DownScroll = 6,
        DeblockingScreen = 9
    }
}
