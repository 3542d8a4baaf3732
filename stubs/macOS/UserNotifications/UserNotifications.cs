// Stand-in for the macOS UserNotifications framework: the namespace only, holding no members, as this program calls none; only a using line names it (GarroVikCast.cs).
namespace UserNotifications
{
	// Makes the namespace exist for those using lines; nothing uses the type.
	internal static class UserNotificationsNamespace
	{
	}
}
