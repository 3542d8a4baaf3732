namespace GarroVik
{
    /// <summary>
    /// Whether the device plays the sound it is sent: PlayOn is the device's result 1.
    /// </summary>
    public enum AudioPlayEnum
    {
        PlayOff,
        PlayOn
    }
}
