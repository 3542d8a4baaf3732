/*
 * Cloud status codes: None is 0 and each other status has its own negative code.
 */
namespace GarroVik
{
    public enum AirCloudStatEnum
    {
        None = 0,
        /// <summary>
        /// Codes count down by one from -100001 to GetUTSFail at -100014.
        /// </summary>
        AirCloudNetworkDiff = -100001,
        AirCloudPhoneNotSetting = -100002,
        AirCloudFobidden = -100003,
        AirCloudStartBackup = -100004,
        AirCloudUpToDate = -100005,
        AirCloudBackupComplete = -100006,
        AirCloudBackupCancel = -100007,
        AirCloudBackupFailed = -100008,
        AirCloudLinkFailed = -100009,
        AirCloudIncomplete = -100010,
        AirCloudDownloadLinkFail = -100011,
        AirCloudDownloadFail = -100012,
        AirCloudWriteFileError = -100013,
        AirCloudGetUTSFail = -100014
    }
}
