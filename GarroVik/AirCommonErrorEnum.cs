/*
 * Shared error codes: None is 0 and NetworkError is -999.
 */
namespace GarroVik
{
    public enum AirCommonErrorEnum
    {
        None = 0,
        NetworkError = -999
    }
}
