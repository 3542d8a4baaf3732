/*
 * Task callback taking an untyped data object and returning a bool.
 */
namespace GarroVik
{
    public delegate bool AirDataCollectorTaskHandler(object objData);
}
