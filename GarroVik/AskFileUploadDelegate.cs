/*
 * Callback signature taking one AskFileUploadActionEventArgs and returning nothing.
 */
namespace GarroVik
{
    public delegate void AskFileUploadDelegate(AskFileUploadActionEventArgs args);
}
