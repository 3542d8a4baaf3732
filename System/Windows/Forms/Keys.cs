namespace System.Windows.Forms
{
    /// <summary>
    /// Key codes and modifier flags with the values of the Windows Forms Keys enumeration.
    /// </summary>
    [Flags]
    public enum Keys
    {
        KeyCode = 0x0000FFFF,
        Modifiers = unchecked((int)0xFFFF0000),
        None = 0x00,
        Back = 0x08,
        Enter = 0x0D,
        Escape = 0x1B,
        End = 0x23,
        Home = 0x24,
        Left = 0x25,
        Up = 0x26,
        Right = 0x27,
        Down = 0x28,
        LWin = 0x5B,
        Shift = 0x00010000,
        Control = 0x00020000,
        Alt = 0x00040000
    }
}
