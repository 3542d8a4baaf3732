// Stand-in for the macOS Foundation framework: NSAppleEventManager (no Apple events reach this host), holding only the members this program calls.
using ObjCRuntime;

namespace Foundation
{
	public enum AEEventClass : uint
	{
		Internet = 0x4755524c,
	}

	public enum AEEventID : uint
	{
		GetUrl = 0x4755524c,
	}

	public class NSAppleEventManager : NSObject
	{
		static readonly NSAppleEventManager shared = new NSAppleEventManager ();

		public static NSAppleEventManager SharedAppleEventManager => shared;

		public void SetEventHandler (NSObject handler, Selector handleEventSelector, AEEventClass eventClass, AEEventID eventID) { }
	}
}
