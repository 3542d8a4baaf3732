/*
 * An empty argument object that carries no data with its event.
 */
namespace GarroVik
{
    public class TerminateEventArgs
    {
        public TerminateEventArgs()
        {
        }
    }
}
