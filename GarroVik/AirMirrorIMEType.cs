/*
 * IME display actions: None 0, Show 1, Hide 2.
 */
namespace GarroVik
{
	public enum AirMirrorIMEType
	{
		None,
		Show,
		Hide
	}
}
