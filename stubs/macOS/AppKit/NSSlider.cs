// Stand-in for the macOS AppKit framework: NSSlider, holding only the members this program calls.
using Foundation;

namespace AppKit
{
	[Register ("NSSlider", true)]
	public class NSSlider : NSControl
	{
	}
}
