// Stand-in for the macOS AppKit framework: NSScreen, holding only the members this program calls.
// The host has one plain 1920x1080 screen at scale 1, its menu bar 25 points high.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSScreen", true)]
	public class NSScreen : NSObject
	{
		internal const int MainDisplayID = 1;
		static readonly NSScreen main = new NSScreen ();

		NSScreen () { }

		public static NSScreen MainScreen => main;
		public static NSScreen [] Screens => new [] { main };

		public virtual CGRect Frame => new CGRect (0, 0, 1920, 1080);
		public virtual CGRect VisibleFrame => new CGRect (0, 0, 1920, 1080 - 25);
		public virtual nfloat BackingScaleFactor => 1;

		public virtual NSDictionary DeviceDescription => NSDictionary.FromObjectAndKey (new NSNumber (MainDisplayID), new NSString ("NSScreenNumber"));
	}
}
