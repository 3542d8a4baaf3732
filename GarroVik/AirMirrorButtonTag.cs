/*
 * Button tags start at None=-1, so OK=0 and the rest run up to DataFlowNotEnough=12.
 */
namespace GarroVik
{
	public enum AirMirrorButtonTag
	{
		None = -1,
		OK,
		Close,
		Retry,
		UpdateCheck,
		ShowGuid,
		UseNotRoot,
		ShowPermissionSet,
		CameraFirstUse,
		Backup,
		ScreenIsntReady,
		SwitchToSimple,
		Upgrade,
		DataFlowNotEnough
	}
}
