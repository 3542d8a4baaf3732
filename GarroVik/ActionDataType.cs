/*
 * Action kinds numbered from 1, View=1 through Install=5.
 */
namespace GarroVik
{
	public enum ActionDataType
	{
		View = 1,
		Click,
		Download,
		Search,
		Install
	}
}
