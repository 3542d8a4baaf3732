namespace SeldeVia
{
    /// <summary>
    /// Picture quality of a mirrored screen. The number travels in the frame header ("t=") and in
    /// the quality commands sent to the phone; a frame without it reads as Unknow (0).
    /// </summary>
    public enum AirMirrorQualityEnum
    {
        Unknow,
        Auto,
        HD,
        VHD,
        VAuto
    }
}
