// Stand-in for the macOS CoreServices framework: the namespace only, holding no members, as this program calls none; only a using line names it (tbNSWindow.cs).
namespace CoreServices
{
	// Makes the namespace exist for those using lines; nothing uses the type.
	internal static class CoreServicesNamespace
	{
	}
}
