/*
 * Search field delegate that turns the Return key's insertNewline: command into an InsertNewLine
 * event.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
	public class tbSearchFieldDelegate : NSSearchFieldDelegate
	{
		public event EventHandler InsertNewLine;

		public tbSearchFieldDelegate()
		{

		}

		public override bool DoCommandBySelector(NSControl control, NSTextView textView, ObjCRuntime.Selector commandSelector)
		{
			if (commandSelector.Name.Compare("insertNewline:"))
			{
				if (InsertNewLine != null)
				{
					InsertNewLine(control, EventArgs.Empty);
				}
				// Reports it handled, so the field does no newline handling of its own.
				return true;
			}
			return false;
		}
	}
}
