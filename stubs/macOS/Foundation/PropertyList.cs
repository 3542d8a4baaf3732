// Stand-in for the macOS Foundation framework: the XML property-list format (read and written with System.Xml) behind NSDictionary and NSArray files, holding only the members this program calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Foundation
{
	internal static class PropertyList
	{
		// The root object of the XML property list in path, or null when the file is missing or not a property list.
		// With mutable set, dictionaries come back as NSMutableDictionary.
		public static NSObject ReadFile (string path, bool mutable)
		{
			try {
				if (string.IsNullOrEmpty (path) || !File.Exists (path))
					return null;
				var doc = new XmlDocument ();
				var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
				using (var reader = XmlReader.Create (path, settings))
					doc.Load (reader);
				var root = doc.DocumentElement;
				if (root == null || root.Name != "plist")
					return null;
				var first = root.ChildNodes.OfType<XmlElement> ().FirstOrDefault ();
				return first == null ? null : Read (first, mutable);
			} catch (XmlException) {
				return null;
			} catch (FormatException) {
				return null;
			} catch (IOException) {
				return null;
			} catch (UnauthorizedAccessException) {
				return null;
			}
		}

		static NSObject Read (XmlElement e, bool mutable)
		{
			switch (e.Name) {
			case "dict":
				var dict = mutable ? new NSMutableDictionary () : new NSDictionary ();
				NSString key = null;
				foreach (var child in e.ChildNodes.OfType<XmlElement> ()) {
					if (child.Name == "key") {
						key = new NSString (child.InnerText);
					} else if (key != null) {
						dict.Set (key, Read (child, mutable));
						key = null;
					} else {
						throw new FormatException ("property list: value without key");
					}
				}
				return dict;
			case "array":
				var items = e.ChildNodes.OfType<XmlElement> ().Select (c => Read (c, mutable)).ToList ();
				return new NSArray (items);
			case "string":
				return new NSString (e.InnerText);
			case "integer":
				return new NSNumber (long.Parse (e.InnerText.Trim (), CultureInfo.InvariantCulture));
			case "real":
				return new NSNumber (double.Parse (e.InnerText.Trim (), CultureInfo.InvariantCulture));
			case "true":
				return new NSNumber (true);
			case "false":
				return new NSNumber (false);
			case "date":
				return (NSDate) DateTime.Parse (e.InnerText.Trim (), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			case "data":
				return NSData.FromArray (Convert.FromBase64String (string.Concat (e.InnerText.Where (c => !char.IsWhiteSpace (c)))));
			default:
				throw new FormatException ("property list: unknown element " + e.Name);
			}
		}

		// Writes root as an XML property list; false (and nothing written) when it holds anything a property list cannot.
		public static bool WriteFile (NSObject root, string path, bool atomically)
		{
			if (string.IsNullOrEmpty (path) || !IsPropertyList (root))
				return false;
			try {
				var sb = new StringBuilder ();
				sb.Append ("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
				sb.Append ("<!DOCTYPE plist PUBLIC \"-//Apple//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">\n");
				sb.Append ("<plist version=\"1.0\">\n");
				Write (sb, root, 0);
				sb.Append ("</plist>\n");
				var bytes = new UTF8Encoding (false).GetBytes (sb.ToString ());
				var full = Path.GetFullPath (path);
				if (atomically) {
					var tmp = Path.Combine (Path.GetDirectoryName (full), "." + Path.GetFileName (full) + "." + Guid.NewGuid ().ToString ("N"));
					File.WriteAllBytes (tmp, bytes);
					File.Move (tmp, full, true);
				} else {
					File.WriteAllBytes (full, bytes);
				}
				return true;
			} catch (IOException) {
				return false;
			} catch (UnauthorizedAccessException) {
				return false;
			}
		}

		static bool IsPropertyList (NSObject o)
		{
			switch (o) {
			case NSDictionary d:
				return d.Pairs.All (p => p.Key is NSString && IsPropertyList (p.Value));
			case NSArray a:
				return a.Items.All (IsPropertyList);
			case NSString _:
			case NSNumber _:
			case NSDate _:
			case NSData _:
				return true;
			default:
				return false;
			}
		}

		static void Write (StringBuilder sb, NSObject o, int depth)
		{
			var pad = new string ('\t', depth);
			switch (o) {
			case NSDictionary d:
				if (d.Count == 0) {
					sb.Append (pad).Append ("<dict/>\n");
					break;
				}
				sb.Append (pad).Append ("<dict>\n");
				foreach (var p in d.Pairs.OrderBy (p => p.Key.ToString (), StringComparer.Ordinal)) {
					sb.Append (pad).Append ('\t').Append ("<key>").Append (Escape (p.Key.ToString ())).Append ("</key>\n");
					Write (sb, p.Value, depth + 1);
				}
				sb.Append (pad).Append ("</dict>\n");
				break;
			case NSArray a:
				if (a.Count == 0) {
					sb.Append (pad).Append ("<array/>\n");
					break;
				}
				sb.Append (pad).Append ("<array>\n");
				foreach (var item in a.Items)
					Write (sb, item, depth + 1);
				sb.Append (pad).Append ("</array>\n");
				break;
			case NSString s:
				sb.Append (pad).Append ("<string>").Append (Escape (s.ToString ())).Append ("</string>\n");
				break;
			case NSNumber n:
				if (n.IsBoolean)
					sb.Append (pad).Append (n.BoolValue ? "<true/>\n" : "<false/>\n");
				else if (n.IsInteger)
					sb.Append (pad).Append ("<integer>").Append (n.Int64Value.ToString (CultureInfo.InvariantCulture)).Append ("</integer>\n");
				else
					sb.Append (pad).Append ("<real>").Append (n.DoubleValue.ToString ("R", CultureInfo.InvariantCulture)).Append ("</real>\n");
				break;
			case NSDate date:
				sb.Append (pad).Append ("<date>").Append (((DateTime) date).ToUniversalTime ().ToString ("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)).Append ("</date>\n");
				break;
			case NSData data:
				sb.Append (pad).Append ("<data>").Append (Convert.ToBase64String (data.ToArray ())).Append ("</data>\n");
				break;
			}
		}

		static string Escape (string s) => s.Replace ("&", "&amp;").Replace ("<", "&lt;").Replace (">", "&gt;");
	}
}
