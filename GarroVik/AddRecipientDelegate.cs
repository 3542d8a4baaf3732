/*
 * Callback signature that receives a single string argument.
 */
namespace GarroVik
{
    public delegate void AddRecipientDelegate(string args);
}
