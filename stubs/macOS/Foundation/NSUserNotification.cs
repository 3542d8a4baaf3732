// Stand-in for the macOS Foundation framework: NSUserNotification and NSUserNotificationCenter (delivered notifications are kept in the center's list; no banner is shown here), holding only the members this program calls.
using System.Collections.Generic;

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
		readonly List<NSUserNotification> delivered = new List<NSUserNotification> ();

		public static NSUserNotificationCenter DefaultUserNotificationCenter => center;

		public void DeliverNotification (NSUserNotification notification)
		{
			lock (delivered)
				delivered.Add (notification);
		}
	}
}
