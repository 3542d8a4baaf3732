/*
 * Event handler signature taking the sender and ActionViewEventArgs.
 */
namespace GarroVik
{
    public delegate void ActionViewHandler(object sender, ActionViewEventArgs e);
}
