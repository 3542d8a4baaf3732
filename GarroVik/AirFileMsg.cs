/*
 * File transfer message kinds numbered implicitly from None=0 to Cloud=10.
 */
namespace GarroVik;

public enum AirFileMsg
{
    None,
    NotLink,
    Upload3G,
    InitBitDataFail,
    SpaceNotEnough,
    Transfer,
    Text,
    Qiniu,
    AWS,
    Garrovik,
    Cloud
}
