/*
 * Login results: Unknow is -1, Failed is 0, Success is 1.
 */
namespace GarroVik;

public enum AirLoginState
{
    Unknow = -1,
    Failed,
    Success
}
