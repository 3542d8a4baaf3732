/*
 * Callback signature taking one FileActionEventArgs and returning nothing.
 */
namespace GarroVik
{
    public delegate void FileActionDelegate(FileActionEventArgs args);
}
