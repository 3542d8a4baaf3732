namespace GarroVik
{
    /// <summary>
    /// ICE policy sent with a stream session ("icePolicy").
    /// </summary>
    public enum NatType
    {
        TURN,
        Relay_UDP
    }
}
