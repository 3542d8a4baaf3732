/*
 * IME status codes in the -200000 range; each mode's success and failure codes come right after
 * its base code.
 */
namespace GarroVik;

public enum AirImeStatEnum
{
    AirIMEAutoSwitch = -200000,
    AirIMEAutoSwitchSuccess = -200001,
    AirIMEAutoSwitchFailure = -200002,
    AirIMEUsb = -200010,
    AirIMEUsbGetInfoFailure = -200011,
    AirIMEUsbGetInfoSuccess = -200012,
    AirIMEUsbSuccess = -200013,
    AirIMEManual = -200014,
    AirIMEManualSuccess = -200015,
    AirIMEManualFailure = -200016
}
