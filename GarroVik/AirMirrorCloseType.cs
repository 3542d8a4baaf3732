/*
 * Close choices: Unknow -1, then AskEveryTime 0, Close 1, No 2.
 */
namespace GarroVik;

public enum AirMirrorCloseType
{
    Unknow = -1,
    AskEveryTime,
    Close,
    No
}
