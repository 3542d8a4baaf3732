/*
 * Control outcomes numbered 0 to 5 in declaration order; Fail is the default value.
 */
namespace GarroVik
{
    public enum ControlStatusEnum
    {
        Fail,
        Success,
        Finish,
        Stop,
        CloseControl,
        StopControl
    }
}
