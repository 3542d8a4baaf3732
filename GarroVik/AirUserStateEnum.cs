/*
 * All = 3 equals AfterGetFriend | AfterGetDevices (1 | 2), although no Flags attribute is
 * declared.
 */
namespace GarroVik
{
    public enum AirUserStateEnum
    {
        None=0,
        AfterGetFriend=1,
        AfterGetDevices=2,
        All=3
    }
}
