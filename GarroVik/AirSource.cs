namespace GarroVik
{
    /// <summary>
    /// Where a free-trial request was started from, sent to the trial page.
    /// </summary>
    public enum AirSource
    {
        MainControllerButton
    }
}
