// Stand-in for the macOS ObjCRuntime framework: Constants (paths of the system libraries), holding only the members this program calls.
namespace ObjCRuntime
{
	public static class Constants
	{
		public const string CoreFoundationLibrary = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
		public const string AppKitLibrary = "/System/Library/Frameworks/AppKit.framework/AppKit";
	}
}
