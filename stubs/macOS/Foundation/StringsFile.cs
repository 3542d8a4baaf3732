// Stand-in for the macOS Foundation framework: the .strings table format ("key" = "value"; with comments, or an XML property list) of .lproj folders, holding only the members this program calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Foundation
{
	internal static class StringsFile
	{
		public static IEnumerable<KeyValuePair<string, string>> Read (string path)
		{
			string text;
			try {
				var bytes = File.ReadAllBytes (path);
				if (bytes.Length >= 2 && bytes [0] == 0xFF && bytes [1] == 0xFE)
					text = Encoding.Unicode.GetString (bytes, 2, bytes.Length - 2);
				else if (bytes.Length >= 2 && bytes [0] == 0xFE && bytes [1] == 0xFF)
					text = Encoding.BigEndianUnicode.GetString (bytes, 2, bytes.Length - 2);
				else
					text = new UTF8Encoding (false).GetString (bytes).TrimStart ('\uFEFF');
			} catch (IOException) {
				yield break;
			}
			if (text.TrimStart ().StartsWith ("<", StringComparison.Ordinal)) {
				if (PropertyList.ReadFile (path, false) is NSDictionary d)
					foreach (var p in d)
						yield return new KeyValuePair<string, string> (p.Key.ToString (), p.Value.ToString ());
				yield break;
			}
			var result = new List<KeyValuePair<string, string>> ();
			int i = 0;
			while (true) {
				var key = Token (text, ref i);
				if (key == null)
					break;
				Skip (text, ref i);
				string value = key;
				if (i < text.Length && text [i] == '=') {
					i++;
					value = Token (text, ref i);
					if (value == null)
						break;
					Skip (text, ref i);
				}
				if (i < text.Length && text [i] == ';')
					i++;
				else
					break;
				result.Add (new KeyValuePair<string, string> (key, value));
			}
			foreach (var p in result)
				yield return p;
		}

		static void Skip (string s, ref int i)
		{
			while (i < s.Length) {
				if (char.IsWhiteSpace (s [i])) {
					i++;
				} else if (s [i] == '/' && i + 1 < s.Length && s [i + 1] == '/') {
					while (i < s.Length && s [i] != '\n')
						i++;
				} else if (s [i] == '/' && i + 1 < s.Length && s [i + 1] == '*') {
					var end = s.IndexOf ("*/", i + 2, StringComparison.Ordinal);
					i = end < 0 ? s.Length : end + 2;
				} else {
					break;
				}
			}
		}

		static string Token (string s, ref int i)
		{
			Skip (s, ref i);
			if (i >= s.Length)
				return null;
			var sb = new StringBuilder ();
			if (s [i] != '"') {
				while (i < s.Length && (char.IsLetterOrDigit (s [i]) || "_$+/:.-".IndexOf (s [i]) >= 0))
					sb.Append (s [i++]);
				return sb.Length == 0 ? null : sb.ToString ();
			}
			i++;
			while (i < s.Length && s [i] != '"') {
				char c = s [i++];
				if (c != '\\' || i >= s.Length) {
					sb.Append (c);
					continue;
				}
				c = s [i++];
				switch (c) {
				case 'n': sb.Append ('\n'); break;
				case 't': sb.Append ('\t'); break;
				case 'r': sb.Append ('\r'); break;
				case 'U':
				case 'u':
					if (i + 4 <= s.Length && int.TryParse (s.Substring (i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var code)) {
						sb.Append ((char) code);
						i += 4;
					}
					break;
				default: sb.Append (c); break;
				}
			}
			i++;
			return sb.ToString ();
		}
	}
}
