// Stand-in for the macOS WebKit framework: WebScriptObject, holding only the members this program calls.
// Values set on it are kept as on any NSObject (SetValueForKey); no script runs, so a script call answers nothing (null).
using Foundation;

namespace WebKit
{
	public class WebScriptObject : NSObject
	{
		internal WebScriptObject () { }

		public NSObject CallWebScriptMethod (string name, NSObject [] arguments) => null;
	}
}
