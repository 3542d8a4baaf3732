namespace GarroVik
{
    /// <summary>
    /// Connection kind reported with a streaming log ("connect_type").
    /// </summary>
    public enum AirCastType
    {
        Cast
    }
}
