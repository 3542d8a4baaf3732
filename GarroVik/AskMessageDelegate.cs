/*
 * Callback signature taking one AskMessageActionEventArgs and returning nothing.
 */
namespace GarroVik
{
    public delegate void AskMessageDelegate(AskMessageActionEventArgs args);

}
