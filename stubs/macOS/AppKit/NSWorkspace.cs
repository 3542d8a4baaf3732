// Stand-in for the macOS AppKit framework: NSWorkspace and NSRunningApplication, holding only the members this program calls.
// Opening a file or URL is told on standard error (what the Mac would open) and succeeds; this program runs once.
using System;
using Foundation;

namespace AppKit
{
	[Register ("NSWorkspace", true)]
	public class NSWorkspace : NSObject
	{
		public static readonly NSString ActiveSpaceDidChangeNotification = new NSString ("NSWorkspaceActiveSpaceDidChangeNotification");

		NSWorkspace () { }

		public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace ();

		public virtual NSNotificationCenter NotificationCenter { get; } = new NSNotificationCenter ();

		public virtual bool OpenUrl (NSUrl url)
		{
			Console.Error.WriteLine ($"NSWorkspace: open URL {url?.AbsoluteString}");
			return url != null;
		}

		public virtual bool OpenFile (string fullPath)
		{
			Console.Error.WriteLine ($"NSWorkspace: open file {fullPath}");
			return !string.IsNullOrEmpty (fullPath);
		}
	}

	[Register ("NSRunningApplication", true)]
	public class NSRunningApplication : NSObject
	{
		NSRunningApplication () { }

		// This process is the one application known here: it answers to the main bundle's identifier.
		public static NSRunningApplication [] GetRunningApplications (string bundleIdentifier)
			=> bundleIdentifier != null && bundleIdentifier == NSBundle.MainBundle.InfoDictionary?.ObjectForKey (new NSString ("CFBundleIdentifier"))?.ToString ()
				? new [] { new NSRunningApplication () }
				: new NSRunningApplication [0];
	}
}
