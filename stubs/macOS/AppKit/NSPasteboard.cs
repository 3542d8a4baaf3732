// Stand-in for the macOS AppKit framework: NSPasteboard and NSPasteboardItem, holding only the members this program calls.
// The general pasteboard lives in memory for the life of the program.
using System;
using System.Collections.Generic;
using System.Text;
using Foundation;

namespace AppKit
{
	[Register ("NSPasteboard", true)]
	public class NSPasteboard : NSObject
	{
		public static readonly NSString NSStringType = new NSString ("NSStringPboardType");
		public static readonly NSString NSTiffType = new NSString ("NSTIFFPboardType");
		public static readonly NSString NSUrlType = new NSString ("NSURLPboardType");
		public static readonly NSString NSFilenamesType = new NSString ("NSFilenamesPboardType");

		readonly List<string> types = new List<string> ();
		readonly Dictionary<string, byte []> data = new Dictionary<string, byte []> ();

		internal NSPasteboard () { }

		public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard ();

		public virtual nint ChangeCount { get; private set; }

		public virtual string [] Types {
			get {
				lock (data)
					return types.ToArray ();
			}
		}

		public virtual nint DeclareTypes (string [] newTypes, NSObject newOwner)
		{
			lock (data) {
				types.Clear ();
				data.Clear ();
				types.AddRange (newTypes ?? Array.Empty<string> ());
				return ++ChangeCount;
			}
		}

		// The pasteboard holds one item: what was last declared and set on it.
		public virtual NSPasteboardItem [] PasteboardItems {
			get {
				lock (data)
					return types.Count == 0 ? new NSPasteboardItem [0] : new [] { new NSPasteboardItem (this) };
			}
		}

		public virtual bool SetDataForType (NSData data, string dataType)
		{
			lock (this.data) {
				if (!types.Contains (dataType))
					return false;
				this.data [dataType] = data?.ToArray () ?? Array.Empty<byte> ();
				return true;
			}
		}

		public virtual bool SetStringForType (string str, string dataType) => SetDataForType (NSData.FromArray (Encoding.UTF8.GetBytes (str ?? "")), dataType);

		public virtual NSData GetDataForType (string dataType)
		{
			lock (data)
				return data.TryGetValue (dataType, out var b) ? NSData.FromArray (b) : null;
		}

		public virtual string GetStringForType (string dataType)
		{
			lock (data)
				return data.TryGetValue (dataType, out var b) ? Encoding.UTF8.GetString (b) : null;
		}
	}

	[Register ("NSPasteboardItem", true)]
	public class NSPasteboardItem : NSObject
	{
		readonly NSPasteboard board;

		internal NSPasteboardItem (NSPasteboard board) { this.board = board; }

		public virtual string GetStringForType (string type) => board.GetStringForType (type);
	}
}
