namespace GarroVik
{
    /// <summary>
    /// The lock flag of the phone's screen-lock command: 1 locks, 0 unlocks.
    /// </summary>
    public enum AirDeviceLockState
    {
        UnLock,
        Lock
    }
}
