/*
 * Call state values numbered implicitly from Ringing=0 to EndcallResult=5.
 */
namespace GarroVik
{
	public enum AirCallStateType
	{
		Ringing,
		HookOff,
		EndCall,
		MissCall,
		MuteResult,
		EndcallResult
	}
}
