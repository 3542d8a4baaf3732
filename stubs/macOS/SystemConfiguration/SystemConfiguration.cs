// Stand-in for the macOS SystemConfiguration framework: the namespace only, holding no members, as this program calls none; only a using line names it (AirHelper.cs).
namespace SystemConfiguration
{
	// Makes the namespace exist for those using lines; nothing uses the type.
	internal static class SystemConfigurationNamespace
	{
	}
}
