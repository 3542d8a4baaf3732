/*
 * Defines the session and setting keys and the language codes. SettingKey members carry no
 * explicit values, so they count from 0 in declaration order and inserting one mid-list shifts
 * every later number.
 */
namespace SeldeVia
{
    public enum SessionKey
    {
        Setting,
    }
    public enum SettingKey
    {
        Remember,
        Minimize,
        Close,
        Language,
        ScreenshotDir,
        AutoStart,

        NotPromptBluetooth,
        NotPromptAudio,
        NotPromptPrivacy,
        NotPromptSystem,
        NotPromptBLE,
        NotPromptWelcome,
        NotPromptTouch,
        NotPromptLock,

        HotKeyBack,
        HotKeyHome,
        HotKeyTask,
        HotKeyControlCenter,
        HotKeyNoticeCenter,
        HotKeyUnlockMouse,
        MouseSensity,
        MouseMoveInterval,
        TouchBoardSensity,
        NormalTouchBoardDirection,
        NormalMouseDirection,
        MouseModeClick,

        ScriptDir,

        TaskDir,

        /// <summary>
        /// PortraitLock is last, at 28, so keys appended after it leave the earlier numbers
        /// unchanged.
        /// </summary>
        PortraitLock,
    }
    public enum LanguageType
    {
        zh_CN = 0,
        en_US = 1,
        vi_VN = 2,
        th_TH = 3,
        ringtone_en_US = 4
    }
}
