// Stand-in for the macOS AppKit framework: NSAlert, holding only the members this program calls.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
	[Register ("NSAlert", true)]
	public class NSAlert : NSObject
	{
		readonly List<NSButton> buttons = new List<NSButton> ();

		public NSAlert () { }

		public virtual NSAlertStyle AlertStyle { get; set; }
		public virtual string MessageText { get; set; } = "";
		public virtual string InformativeText { get; set; } = "";
		public virtual NSImage Icon { get; set; }
		public virtual NSButton [] Buttons => buttons.ToArray ();

		public virtual NSButton AddButton (string title)
		{
			var b = new NSButton { Title = title ?? "", Tag = (nint) ((long) NSAlertButtonReturn.First + buttons.Count) };
			buttons.Add (b);
			return b;
		}

		// A headless host has no one to click: the alert answers with its default button, the first, as Return would.
		public virtual nint RunModal ()
		{
			Console.Error.WriteLine ($"NSAlert: {MessageText} {InformativeText}".TrimEnd ());
			return (nint) (long) NSAlertButtonReturn.First;
		}
	}
}
