/*
 * Values 0 to 5 follow declaration order, not the digits in the names, so t30 is 3.
 */
namespace GarroVik
{
    public enum CloseNotifyTimeEnum
    {
        t5,
        t7,
        t15,
        t30,
        t60,
        Never
    }
}
