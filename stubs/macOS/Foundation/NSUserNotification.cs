// Stand-in for the macOS Foundation framework: NSUserNotification and NSUserNotificationCenter (no banner is shown here), holding only the members this program calls.
namespace Foundation
{
	public class NSUserNotification : NSObject
	{
		public string Title { get; set; }
		public string InformativeText { get; set; }
		public string SoundName { get; set; }
	}

	public class NSUserNotificationCenter : NSObject
	{
		static readonly NSUserNotificationCenter center = new NSUserNotificationCenter ();

		public static NSUserNotificationCenter DefaultUserNotificationCenter => center;

		public void DeliverNotification (NSUserNotification notification) { }
	}
}
