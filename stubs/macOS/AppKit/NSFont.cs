// Stand-in for the macOS AppKit framework: NSFont and NSFontManager, holding only the members this program calls.
// A font keeps its family and size; metrics follow the proportions of the system font.
using System;
using System.Linq;
using Foundation;

namespace AppKit
{
	[Register ("NSFont", true)]
	public class NSFont : NSObject
	{
		internal const string SystemFamily = ".AppleSystemUIFont";

		// The families every Mac has installed, which a name must belong to.
		static readonly string [] installedFamilies = {
			SystemFamily, "Helvetica", "Helvetica Neue", "Lucida Grande", "Arial", "Times New Roman", "Courier", "Courier New",
			"Menlo", "Monaco", "Geneva", "PingFang SC", "PingFang TC", "Hiragino Sans GB", "Heiti SC", "Songti SC", "Avenir", "Avenir Next"
		};

		internal NSFont (string family, nfloat size)
		{
			FamilyName = family;
			PointSize = size;
		}

		public virtual string FamilyName { get; }
		public virtual nfloat PointSize { get; }

		public virtual nfloat Ascender => (nfloat) (PointSize * 0.952);
		public virtual nfloat Descender => (nfloat) (-PointSize * 0.241);

		public static nfloat SystemFontSize => 13;
		public static nfloat SmallSystemFontSize => 11;

		public static NSFont SystemFontOfSize (nfloat fontSize) => SystemFontOfSize (fontSize, NSFontWeight.Regular);
		public static NSFont SystemFontOfSize (nfloat fontSize, nfloat weight) => new NSFont (SystemFamily, Size (fontSize));
		public static NSFont BoldSystemFontOfSize (nfloat fontSize) => SystemFontOfSize (fontSize, NSFontWeight.Bold);
		public static NSFont MonospacedDigitSystemFontOfSize (nfloat fontSize, nfloat weight) => SystemFontOfSize (fontSize, weight);

		// A size of zero or less means the standard system size.
		static nfloat Size (nfloat fontSize) => fontSize <= 0 ? SystemFontSize : fontSize;

		// A face is named by its family and style ("Helvetica-Bold", "Helvetica Neue Bold"); unknown names give null.
		public static NSFont FromFontName (string fontName, nfloat fontSize)
		{
			if (string.IsNullOrEmpty (fontName))
				return null;
			var family = FindFamily (fontName);
			return family == null ? null : new NSFont (family, Size (fontSize));
		}

		internal static string FindFamily (string name)
			=> installedFamilies.Where (f => name.StartsWith (f, StringComparison.OrdinalIgnoreCase)).OrderByDescending (f => f.Length).FirstOrDefault ();
	}

	[Register ("NSFontManager", true)]
	public class NSFontManager : NSObject
	{
		public NSFontManager () { }

		public static NSFontManager SharedFontManager { get; } = new NSFontManager ();

		public virtual NSFont FontWithFamily (string family, NSFontTraitMask traits, nint weight, nfloat size)
		{
			var known = family == null ? null : NSFont.FindFamily (family);
			if (known == null || known.Length != family.Length)
				return null;
			return new NSFont (known, size);
		}
	}
}
