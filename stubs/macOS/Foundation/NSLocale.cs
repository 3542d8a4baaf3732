// Stand-in for the macOS Foundation framework: NSLocale (the user's locale, from .NET's current culture), holding only the members this program calls.
using System.Globalization;

namespace Foundation
{
	public class NSLocale : NSObject
	{
		readonly CultureInfo culture;

		NSLocale (CultureInfo culture) { this.culture = culture; }

		public static NSLocale CurrentLocale => new NSLocale (CultureInfo.CurrentCulture);

		// "en_US" style; the invariant culture (no LANG set) reads as the Mac's default locale, en_US.
		public string LocaleIdentifier => string.IsNullOrEmpty (culture.Name) ? "en_US" : culture.Name.Replace ('-', '_');
	}
}
