namespace SeldeVia
{
    /// <summary>
    /// Android key codes (AKEYCODE_* of the NDK's keycodes.h) sent to a USB-attached device.
    /// </summary>
    public enum AndroidKeyCode
    {
        AKEYCODE_HOME = 3,
        AKEYCODE_BACK = 4,
        AKEYCODE_DPAD_UP = 19,
        AKEYCODE_DPAD_DOWN = 20,
        AKEYCODE_DPAD_LEFT = 21,
        AKEYCODE_DPAD_RIGHT = 22,
        AKEYCODE_SHIFT_LEFT = 59,
        AKEYCODE_ENTER = 66,
        AKEYCODE_DEL = 67,
        AKEYCODE_ESCAPE = 111,
        AKEYCODE_MOVE_HOME = 122,
        AKEYCODE_MOVE_END = 123,
        AKEYCODE_APP_SWITCH = 187
    }
}
