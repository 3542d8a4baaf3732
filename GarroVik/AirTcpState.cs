/*
 * Connection states: Error = -2 and None = -1 sit below the lifecycle values 0 to 3.
 */
namespace GarroVik
{
    /// <summary>
    /// 连接状态
    /// </summary>
    public enum AirTcpState
    {
        Error = -2,
        None = -1,
        Connecting = 0,
        Open = 1,
        Closing = 2,
        Closed = 3,
    }

}
