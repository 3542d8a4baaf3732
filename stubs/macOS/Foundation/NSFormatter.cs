// Stand-in for the macOS Foundation framework: NSFormatter (the base of a text field's formatter), holding only the members this program calls.
namespace Foundation
{
	public class NSFormatter : NSObject
	{
		public virtual string StringFor (NSObject value) => value?.ToString ();

		public virtual bool GetObjectValue (out NSObject obj, string str, out NSString error)
		{
			obj = str == null ? null : new NSString (str);
			error = null;
			return true;
		}

		public virtual bool IsPartialStringValid (string partialString, out string newString, out NSString error)
		{
			newString = null;
			error = null;
			return true;
		}
	}
}
