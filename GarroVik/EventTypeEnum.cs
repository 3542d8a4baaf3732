/*
 * Event kinds numbered 0 to 7; None is 3, so the default value is DidChange.
 */
namespace GarroVik
{
    public enum EventTypeEnum
    {
        DidChange,
        KeyDown,
        MouseDown,
        None,
        EndEditing,
        KeyUp,
        Enter,
        Deactivated
    }
}
