// Stand-in for the macOS WebKit framework: WebScriptObject, holding only the members this program calls.
// The object keeps the values set on it; no script runs, so a script call answers nothing (null).
using System.Collections.Generic;
using Foundation;

namespace WebKit
{
	public class WebScriptObject : NSObject
	{
		readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject> ();

		internal WebScriptObject () { }

		public new void SetValueForKey (NSObject value, NSString key)
		{
			values [key.ToString ()] = value;
		}

		public NSObject CallWebScriptMethod (string name, NSObject [] arguments) => null;
	}
}
