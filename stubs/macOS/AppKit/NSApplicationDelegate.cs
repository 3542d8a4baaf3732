// Stand-in for the macOS AppKit framework: NSApplicationDelegate, holding only the members this program calls.
using Foundation;

namespace AppKit
{
	public interface INSApplicationDelegate
	{
	}

	[Register ("NSApplicationDelegate", true)]
	public class NSApplicationDelegate : NSObject, INSApplicationDelegate
	{
		public NSApplicationDelegate () { }

		public virtual void WillFinishLaunching (NSNotification notification) { }
		public virtual void DidFinishLaunching (NSNotification notification) { }
		public virtual NSApplicationTerminateReply ApplicationShouldTerminate (NSApplication sender) => NSApplicationTerminateReply.Now;
		public virtual void WillTerminate (NSNotification notification) { }
		public virtual bool ApplicationShouldHandleReopen (NSApplication sender, bool hasVisibleWindows) => true;
		public virtual void DidBecomeActive (NSNotification notification) { }
		public virtual void DidResignActive (NSNotification notification) { }
		public virtual void DidHide (NSNotification notification) { }
		public virtual void DidUnhide (NSNotification notification) { }
	}
}
