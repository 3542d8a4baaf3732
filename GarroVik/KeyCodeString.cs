namespace GarroVik
{
    /// <summary>
    /// macOS virtual key codes (NSEvent.KeyCode) of the keys the default hot keys use; hot keys
    /// store these numbers.
    /// </summary>
    public enum KeyCodeString
    {
        escapeKEY = 53,
        F5 = 96,
        F3 = 99,
        F4 = 118,
        F2 = 120,
        F1 = 122,
        downArrowKEY = 125,
        upArrowKEY = 126
    }
}
