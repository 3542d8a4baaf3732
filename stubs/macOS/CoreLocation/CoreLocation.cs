// Stand-in for the macOS CoreLocation framework: the namespace only, holding no members, as this program calls none; only a using line names it (CastMainController.WindowSetup.cs).
namespace CoreLocation
{
	// Makes the namespace exist for those using lines; nothing uses the type.
	internal static class CoreLocationNamespace
	{
	}
}
