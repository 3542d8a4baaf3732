/*
 * Mirror states: OK is 0, negative codes run down to -6 and positive codes run up to 10.
 */
namespace GarroVik
{
	public enum AirMirrorState
	{
		InitTimeOutToNoRoot = -6,
		USBConnectFailure = -5,
		InitTimeoutButUnlinked = -4,
		InitTimeoutButLinked = -3,
		GetUrlFailed = -2,
		Unknow = -1,
		OK = 0,
		Unsupport = 1,
		VersionUnsupport = 2,
		RootTimeout = 3,
		RootDeny = 4,
		NotRoot = 5,
		PluginNotInstalled = 6,
		KillFailure = 7,
		StartFailure = 8,
		NonRootFailure = 9,
		NoRemoteAccess = 10
	}
}
