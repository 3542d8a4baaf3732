// Stand-in for the macOS AppKit framework: NSFont and NSFontManager, holding only the members this program calls.
// A font keeps its family, name, size and traits; metrics follow the proportions of the system font.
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

		internal NSFont (string family, string name, nfloat size, NSFontTraitMask traits, nfloat weight)
		{
			FamilyName = family;
			FontName = name;
			PointSize = size;
			Traits = traits;
			Weight = weight;
		}

		public virtual string FamilyName { get; }
		public virtual string FontName { get; }
		public virtual nfloat PointSize { get; }
		internal NSFontTraitMask Traits { get; }
		internal nfloat Weight { get; }

		public virtual nfloat Ascender => (nfloat) (PointSize * 0.952);
		public virtual nfloat Descender => (nfloat) (-PointSize * 0.241);

		public static nfloat SystemFontSize => 13;
		public static nfloat SmallSystemFontSize => 11;

		public static NSFont SystemFontOfSize (nfloat fontSize) => SystemFontOfSize (fontSize, NSFontWeight.Regular);
		public static NSFont SystemFontOfSize (nfloat fontSize, nfloat weight)
			=> new NSFont (SystemFamily, weight >= NSFontWeight.Bold ? ".SFNS-Bold" : ".SFNS-Regular", Size (fontSize), weight >= NSFontWeight.Bold ? NSFontTraitMask.Bold : 0, weight);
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
			if (family == null)
				return null;
			var style = fontName.Substring (family.Length).Trim (' ', '-');
			NSFontTraitMask traits = 0;
			if (style.IndexOf ("Bold", StringComparison.OrdinalIgnoreCase) >= 0)
				traits |= NSFontTraitMask.Bold;
			if (style.IndexOf ("Italic", StringComparison.OrdinalIgnoreCase) >= 0 || style.IndexOf ("Oblique", StringComparison.OrdinalIgnoreCase) >= 0)
				traits |= NSFontTraitMask.Italic;
			return new NSFont (family, fontName, Size (fontSize), traits, (traits & NSFontTraitMask.Bold) != 0 ? NSFontWeight.Bold : NSFontWeight.Regular);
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
			var style = (traits & NSFontTraitMask.Bold) != 0 ? ((traits & NSFontTraitMask.Italic) != 0 ? "-BoldItalic" : "-Bold") : (traits & NSFontTraitMask.Italic) != 0 ? "-Italic" : "";
			return new NSFont (known, known.Replace (" ", "") + style, size, traits, (traits & NSFontTraitMask.Bold) != 0 ? NSFontWeight.Bold : NSFontWeight.Regular);
		}
	}
}
