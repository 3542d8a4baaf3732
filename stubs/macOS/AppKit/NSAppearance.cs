// Stand-in for the macOS AppKit framework: NSAppearance and NSAnimationContext, holding only the members this program calls.
// Animations are not played: their changes apply at once and the completion runs after.
using System;
using Foundation;

namespace AppKit
{
	[Register ("NSAppearance", true)]
	public class NSAppearance : NSObject
	{
		public static readonly NSString NameAqua = new NSString ("NSAppearanceNameAqua");

		NSAppearance () { }

		public static NSAppearance GetAppearance (NSString name) => name == null ? null : new NSAppearance ();
	}

	[Register ("NSAnimationContext", true)]
	public class NSAnimationContext : NSObject
	{
		NSAnimationContext () { }

		public virtual double Duration { get; set; } = 0.25;

		public static void RunAnimation (Action<NSAnimationContext> changes, Action completionHandler)
		{
			changes?.Invoke (new NSAnimationContext ());
			completionHandler?.Invoke ();
		}
	}
}
