/*
 * Addon error, function-key and status codes.
 */
namespace GarroVik;

public enum AddonErrorEnum
{
    None = 0,
    NotSupportIme = 1,
    NeedPermissions = 2
}

public enum AddonFuncKeysEnum
{
    Back = 1,
    Home = 2,
    Recent = 3,
    SlideUp = 4,
    SlidDown = 5,
    /// <summary>
    /// The arrow keys jump to 10 through 13, so Notice=14, ControlCenter=15, ScrollUp=16 and
    /// ScrollDown=17.
    /// </summary>
    UpArrow = 0xA,
    DownArrow = 0xB,
    LeftArrow = 0xC,
    RightArrow = 0xD,
    Notice,
    ControlCenter,
    ScrollUp,
    ScrollDown
}

public enum AddonStatusEnum
{
    NotInstall = 0,
    NeedUpdate = 1,
    NoAuthorizeAuxiliary = 2,
    Accept = 3,
    Refused = 4
}
