// Stand-in for the macOS Quartz framework: the namespace only, holding no members, as this program calls none; only a using line names it (MyRTC.cs).
namespace Quartz
{
	// Makes the namespace exist for those using lines; nothing uses the type.
	internal static class QuartzNamespace
	{
	}
}
