namespace SeldeVia
{
    /// <summary>
    /// Result codes of the MobileDevice calls (0xE8000000 range), plus the program's own code for
    /// a host whose device support is too old.
    /// </summary>
    public enum kAMDError : uint
    {
        kAMDSuccess = 0x0,
        kAMDUndefinedError = 0xE8000001,
        kAMDInvalidHostIDError = 0xE800001C,
        /// <summary>
        /// Not a framework code: set by the connect path itself, kept outside the framework's
        /// range.
        /// </summary>
        kAMDiTunesVersionTooLow = 0xFFFFFFFF
    }
}
