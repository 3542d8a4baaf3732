/*
 * Turns macOS key events into compact hotkey strings and turns those strings back into readable
 * labels. GetInputHotKey reads an event's modifier flags and key code and joins digit codes with
 * '^'. GetHotKeyString splits that form and maps each modifier digit through the sign or name
 * table. IsValidHotKey checks a label against reserved shortcuts. The digit constants must stay
 * aligned with the order of _keySigns and _keySignTexts, because digit d is looked up at index d -
 * 1.
 */
using System;
using SeldeVia;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	public static class AirHotKeys
	{
		
		/// <summary>
		/// CTRL
		/// </summary>
		public const string ControlKeyMask = "1";
		
		/// <summary>
		/// OPTION
		/// </summary>
		public const string AlternateKeyMask = "2";
		
		/// <summary>
		/// CMD
		/// </summary>
		public const string CommandKeyMask = "3";
		
		/// <summary>
		/// SHIFT
		/// </summary>
		public const string ShiftKeyMask = "4";
		
		/// <summary>
		/// Reserved shortcuts are in display-symbol form, so IsValidHotKey needs the label built by
		/// GetHotKeyString, not the digit form.
		/// </summary>
		static readonly string[] _invalidKeys = {
			"⌘A",
			"⌘V",
			"⌘X",
			"⌘C",
			"⌘Z",
			"⌘M",
			"⇧⌘Z",
			"⌘W",
			"⌘H",
			"⌥⌘H",
			"⌘,",
			"⌘."
		};
		
		static readonly string[] _keySigns = {
			"^",
			"⌥",
			"⌘",
			"⇧"
		};
		
		static readonly string[] _keySignTexts = {
			"Control",
			"Option",
			"Command",
			"Shift"
		};
		
		
		public static string GetHotKeySign(NSEventModifierMask modifierMask)
		{
			// Matches only one exact mask value; a combination such as Control plus Shift, or any
			// extra flag bit, falls to the empty string.
			switch (modifierMask)
			{
				case NSEventModifierMask.ControlKeyMask:
					return _keySigns[0];
				case NSEventModifierMask.AlternateKeyMask:
					return _keySigns[1];
				case NSEventModifierMask.CommandKeyMask:
					return _keySigns[2];
				case NSEventModifierMask.ShiftKeyMask:
					return _keySigns[3];
				default:
					return "";
			}
		}
		
		

		public static bool ExistsMaskKey(NSEvent theEvent)
		{
			if ((theEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask)
			{
				return true;
			}

			if ((theEvent.ModifierFlags & NSEventModifierMask.AlternateKeyMask) ==
			    NSEventModifierMask.AlternateKeyMask)
			{
				return true;
			}

			if ((theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask)
			{
				return true;
			}

			if ((theEvent.ModifierFlags & NSEventModifierMask.CommandKeyMask) == NSEventModifierMask.CommandKeyMask)
			{
				return true;
			}
			
			return false;
		}

		

		public static string GetInputHotKey(NSEvent theEvent)
		{
			var hotKey = "";
			// Modifiers are appended in the fixed order Control, Option, Shift, Command, so Shift
			// with Command yields "4^3" whatever order they were pressed in.
			if ((theEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask)
			{
				hotKey = "1";
			}

			if ((theEvent.ModifierFlags & NSEventModifierMask.AlternateKeyMask) ==
			    NSEventModifierMask.AlternateKeyMask)
			{
				if (hotKey.Length > 0)
				{
					hotKey += "^2";
				}
				else
				{
					hotKey = "2";
				}
			}

			if ((theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask)
			{
				if (hotKey.Length > 0)
				{
					hotKey += "^4";
				}
				else
				{
					hotKey = "4";
				}
			}

			if ((theEvent.ModifierFlags & NSEventModifierMask.CommandKeyMask) == NSEventModifierMask.CommandKeyMask)
			{
				if (hotKey.Length > 0)
				{
					hotKey += "^3";
				}
				else
				{
					hotKey = "3";
				}
			}

			var keyCode = theEvent.KeyCode;
			// The key code becomes the final segment unless it is one of these excluded codes, in
			// which case the string holds only modifier digits. Example: Control and Shift with
			// key code 0 gives "1^4^0".
			if (keyCode != 54 && keyCode != 55 && keyCode != 56 && keyCode != 58 && keyCode != 59 && keyCode != 60 && keyCode != 61 && keyCode != 62)
			{
				if (hotKey.Length > 0)
				{
					hotKey = hotKey + "^" + theEvent.KeyCode;
				}
				else
				{
					hotKey = theEvent.KeyCode.ToString();
				}
			}
			
			return hotKey;
		}

		public static bool IsValidHotKey(string hotKey)
		{
			var isValid = true;
			foreach (var e in _invalidKeys)
			{
				// The key is invalid as soon as Compare reports a match with any reserved entry,
				// and the loop stops at that first match.
				if (!hotKey.Compare(e))
				{
					continue;
				}
				isValid = false;
				break;
			}
			
			return isValid;
		}

		public static string GetHotKeyString(string hotKey, bool normalText = false)
		{
			var str = "";
			if (hotKey.IsNotEmpty())
			{
				var strs = hotKey.Split('^');
				if (strs.Length != 0)
				{
					// Every segment but the last is a modifier digit, and the last is cast to
					// NSKey for ToKeyString. "1^4^0" gives "^⇧" plus the key text, or
					// "Control+Shift+" plus the key text when normalText is set. A non-numeric
					// segment throws from int.Parse, and a digit outside 1 to 4 throws on the
					// table index.
					for (var i = 0; i < strs.Length - 1; i++)
					{
						if (normalText)
						{
							str = str + _keySignTexts[int.Parse(strs[i]) - 1] + "+";
						}
						else
						{
							str = str + _keySigns[int.Parse(strs[i]) - 1];
						}
					}
					str = str + ((NSKey) int.Parse(strs[strs.Length - 1])).ToKeyString();
				}
			}
			return str;
		}
	}
}
