/*
 * Friend request result codes: Unknow 0, Success 1, and the others from 100.
 */
namespace GarroVik;

public enum AirFriendErrCode
{
    Unknow = 0,
    Success = 1,
    NotGarroVikUser = 100,
    Exists = 101
}
