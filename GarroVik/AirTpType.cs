/*
 * Login types numbered 0 to 4, with Account and Token after the three providers.
 */
#pragma warning disable 1591


namespace GarroVik
{
    /// <summary>
    /// 第三方登陆类型
    /// </summary>
    public enum AirTpType
    {
        Facebook = 0,
        Google = 1,
        Twitter = 2,
        Account = 3,
        Token = 4
    }

}
