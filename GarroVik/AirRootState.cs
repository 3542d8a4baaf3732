namespace GarroVik
{
    /// <summary>
    /// adb_shell是电脑端发送的READY,1 root, 2 KingRoot，-1 Unknow 
    /// </summary>
    public enum AirRootState
    {
        /// <summary>
        /// ADBShell = 3 is not listed in the summary above this enum.
        /// </summary>
        Unknow = -1,
        NotRooted = 0,
        Rooted = 1,
        KingRoot = 2,
        ADBShell = 3
    }
}
