/*
 * Cloud operation states: Unknow is 0 and the rest run upward from Progress=1 to
 * WriteFileError=16.
 */
namespace GarroVik;

public enum AirCloudType
{
    Unknow = 0,
    Progress,
    Begining,
    LinkFailed,
    Ended,
    Disconnected,
    Completed,
    Canceled,
    UpToDate,
    Failure,
    Running,
    Incomplete,
    NoFiles,
    DownloadFail,
    DownloadLinkFail,
    GetUTSFail,
    WriteFileError
}
