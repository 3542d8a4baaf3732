// Stand-in for the macOS AppKit framework: NSSearchFieldDelegate (a text field's delegate), holding only the members this program calls.
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public interface INSTextFieldDelegate
	{
	}

	[Register ("NSSearchFieldDelegate", true)]
	public class NSSearchFieldDelegate : NSObject, INSTextFieldDelegate
	{
		public NSSearchFieldDelegate () { }

		public virtual bool DoCommandBySelector (NSControl control, NSTextView textView, Selector commandSelector) => false;
	}
}
