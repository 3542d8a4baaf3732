/*
 * Reasons numbered 0 to 5; Normal = 0 is the default value.
 */
namespace GarroVik
{
    public enum KnockoutTypeEnum
    {
        Normal = 0,
        ChangedPwd = 1,
        UnBind = 2,
        RefreshTokenFail = 3,
        ViolationsAccount = 4,
        DeleteAccount=5
    }
}
