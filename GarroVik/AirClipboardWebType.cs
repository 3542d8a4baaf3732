/*
 * Clipboard web states: the set states are 0 to 3 and the get states 10 to 13.
 */
namespace GarroVik
{
	public enum AirClipboardWebType
	{
		SetLoading,
		SetSuccess,
		SetFailure,
		SetIsNull,
		GetLoading = 10,
		GetSuccess,
		GetFailure,
		GetIsNull
	}
}
