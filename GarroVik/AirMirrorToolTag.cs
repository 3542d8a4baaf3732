/*
 * Tool tags numbered Screenshot=0 to TurnLeft=3.
 */
namespace GarroVik
{
	public enum AirMirrorToolTag
	{
		Screenshot,
		Record,
		Resolution,
		TurnLeft
	}
}
