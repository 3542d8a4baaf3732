/// <summary>
/// Enumerates install results: one success value and four distinct error kinds.
/// </summary>
public enum AppInstallType
{
    Succeed,
    LinkError,
    DownloadError,
    AppleAnalyseError,
    InstallError
}
