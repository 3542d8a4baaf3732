// Stand-in for the macOS CoreFoundation framework: CFString (a string with a handle to pass to native calls), holding only the members this program calls.
using System;
using Foundation;

namespace CoreFoundation
{
	public class CFString
	{
		readonly string value;

		public CFString (string str)
		{
			value = str ?? throw new ArgumentNullException (nameof (str));
			Handle = NSObject.NewHandle ();
		}

		public IntPtr Handle { get; }

		public override string ToString () => value;
	}
}
