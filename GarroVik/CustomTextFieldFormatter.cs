/*
 * Shows a text field's value as a plain string and caps typing at a maximum length. Over-long
 * input is trimmed and, for ActionTextField fields, the cursor is moved. A subscribed handler can
 * replace the length rule.
 */
using Foundation;
using AppKit;

namespace GarroVik
{
	public class CustomTextFieldFormatter:NSFormatter
	{
		private  int _maxLength;
		private NSTextField _textField;
		public delegate bool IsPartialStringValidHander(CustomTextFieldFormatter formatter,string partialString, out string newString);
		public event IsPartialStringValidHander IsPartialStringValidEvent;
		public int MaxLength {
			get {
				return _maxLength;
			}
		}

		public  CustomTextFieldFormatter(NSTextField textField,int maxLength)
		{
			_maxLength = maxLength;
			_textField = textField;
		}

		public override  string StringFor (NSObject value)
		{
			if (value == null)
				return "";
			return value.ToString ();
		}

		public override  bool GetObjectValue (out NSObject obj, string str, out NSString error)
		{
			// Any string is accepted as is, wrapped as an NSString, with an empty error.
			obj = (NSString)str;
			error = new NSString ("");
			return true;
		}

		public override bool IsPartialStringValid (string partialString, out string newString, out NSString error)
		{
			newString = "";
			error = new NSString ("");

			// When a handler is attached, its result and replacement string are used and the
			// length check below is skipped.
			if (IsPartialStringValidEvent != null)
			{
				return IsPartialStringValidEvent(this,partialString,out newString);
			}

			// Over-long input is rejected and newString holds its first MaxLength characters.
			if (partialString.Length > _maxLength) {
				newString = partialString.Substring (0, _maxLength);
				if (_textField != null && _textField.IsEqualOrSubclassOf<ActionTextField> ()) {
					var loc = _textField.CurrentEditor.SelectedRange.Location;
					// A cursor below MaxLength moves one place right, e.g. 2 with MaxLength 5
					// becomes 3; at or past MaxLength it stays.
					if (loc < _maxLength)
						loc++;
					_textField.ToObject<ActionTextField> ().CurrentRange = new NSRange(loc,0);
				}
				return false;
			} else {
				return true;
			}
		}
	}
}
