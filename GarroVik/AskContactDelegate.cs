/*
 * Signature for a void callback that takes no arguments.
 */
namespace GarroVik
{
    public delegate void AskContactDelegate();
}
