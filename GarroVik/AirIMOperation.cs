/*
 * Message operation codes; each request is followed by its response value, as with 2 and 3 or 7
 * and 8.
 */
namespace GarroVik;

public enum AirIMOperation
{
    Unknow = 0,
    HeartBeatRequest = 2,
    HeartBeatResponse = 3,
    Message = 5,
    AuthRequest = 7,
    AuthResponse = 8
}
