namespace GarroVik
{
    /// <summary>
    /// The "alert" value of the stop-remote-support command: 0 stops without telling the other
    /// side's user (source logout), StopByTech tells them the technician ended the session.
    /// </summary>
    public static class RCC_StopOption
    {
        public const int StopByTech = 1;
    }
}
